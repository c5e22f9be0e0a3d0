/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace EvvaTix.SaaS.Backup.Agent.UI.Views
{
    public partial class DashboardView : UserControl
    {
        public DashboardView()
        {
            // Named child controls exist only after this call.
            InitializeComponent();
        }
    }
}
