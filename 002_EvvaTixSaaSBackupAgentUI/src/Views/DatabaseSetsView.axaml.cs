using Avalonia.Controls;
namespace EvvaTix.SaaS.Backup.Agent.UI.Views
{
    public partial class DatabaseSetsView : UserControl
    {
        public DatabaseSetsView()
        {
            // Loads the paired XAML markup; without it the view shows nothing.
            InitializeComponent();
        }
    }
}
