/*
 * Avalonia user control whose layout is defined entirely by its markup.
 */
using Avalonia.Controls;

namespace EvvaTix.SaaS.Backup.Agent.UI.Views;

public partial class SyncStatusView : UserControl
{
    public SyncStatusView()
    {
        // Loads the paired markup; must run before using named child controls.
        InitializeComponent();
    }
}
