/*
 * Code-behind for the About view; its constructor only loads the view's markup.
 */
using Avalonia.Controls;

namespace EvvaTix.SaaS.Backup.Agent.UI.Views;

public partial class AboutView : UserControl
{
    public AboutView()
    {
        InitializeComponent();
    }
}
