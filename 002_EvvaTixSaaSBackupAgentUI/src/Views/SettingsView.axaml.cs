using Avalonia.Controls;

namespace EvvaTix.SaaS.Backup.Agent.UI.Views
{
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            // Loads the paired XAML layout; named controls stay null until this runs.
            InitializeComponent();
        }
    }
}
