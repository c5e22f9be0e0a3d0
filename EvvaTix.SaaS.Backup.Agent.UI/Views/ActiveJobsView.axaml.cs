/*
 * Avalonia user control whose constructor loads its layout from the paired XAML markup.
 */
using Avalonia.Controls;
using EvvaTix.SaaS.Backup.Agent.UI.Converters;

namespace EvvaTix.SaaS.Backup.Agent.UI.Views;

public partial class ActiveJobsView : UserControl
{
    public ActiveJobsView()
    {
        InitializeComponent();
    }
}
