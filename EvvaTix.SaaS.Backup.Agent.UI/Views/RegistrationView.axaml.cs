/*
 * Avalonia view that calls OnViewAppeared on its RegistrationViewModel data context each time the
 * view is attached to the visual tree.
 */
using Avalonia.Controls;
using EvvaTix.SaaS.Backup.Agent.UI.ViewModels;

namespace EvvaTix.SaaS.Backup.Agent.UI.Views;

public partial class RegistrationView : UserControl
{
    public RegistrationView()
    {
        InitializeComponent();
        AttachedToVisualTree += (s, e) =>
        {
            // A null or different DataContext is skipped without error.
            if (DataContext is RegistrationViewModel vm)
            {
                vm.OnViewAppeared();
            }
        };
    }
}
