/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace EvvaTix.SaaS.Backup.Agent.UI.Views;

public partial class ReportsView : UserControl
{
    public ReportsView()
    {
        // Named controls from the markup exist only after this call.
        InitializeComponent();
    }
}
