/*
 * Avalonia window code-behind whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace EvvaTix.SaaS.Backup.Agent.UI.Views
{
    public partial class SyncStatusWindow : Window
    {
        public SyncStatusWindow()
        {
            InitializeComponent();
        }
    }
}
