using Avalonia.Controls;
using Avalonia.Markup.Xaml;
namespace EvvaTix.SaaS.Backup.Agent.UI.Views;

public class PassedJobsView : UserControl
{
    public PassedJobsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Passing false skips loading the markup, leaving the control empty.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
