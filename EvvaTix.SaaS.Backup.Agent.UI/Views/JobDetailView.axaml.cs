/*
 * Avalonia user control whose visual content is built from its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace EvvaTix.SaaS.Backup.Agent.UI.Views;

public partial class JobDetailView : UserControl
{
    public JobDetailView()
    {
        // Populates this control from markup; without this call the view stays empty.
        AvaloniaXamlLoader.Load(this);
    }
}
