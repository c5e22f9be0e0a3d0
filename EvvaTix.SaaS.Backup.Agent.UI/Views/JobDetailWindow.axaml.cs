/*
 * Avalonia window code-behind whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Layout;

namespace EvvaTix.SaaS.Backup.Agent.UI.Views;

public partial class JobDetailWindow : Window
{
    public JobDetailWindow()
    {
        // Builds the controls declared in the paired XAML markup.
        InitializeComponent();
    }
}
