using Avalonia.Controls;

namespace EvvaTix.SaaS.Backup.Agent.UI.Views;

public partial class DocumentSetsView : UserControl
{
    public DocumentSetsView()
    {
        // Builds the controls from DocumentSetsView.axaml; named elements are null until then.
        InitializeComponent();
    }
}
