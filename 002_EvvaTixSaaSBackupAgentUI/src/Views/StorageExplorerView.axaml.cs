using System;
using Avalonia.Controls;
namespace EvvaTix.SaaS.Backup.Agent.UI.Views;

public partial class StorageExplorerView : UserControl
{
    public StorageExplorerView()
    {
        InitializeComponent();
        this.GetObservable(BoundsProperty).Subscribe(bounds =>
        {
            // Resizes before DataContext is set are ignored until the next bounds change.
            if (DataContext is ViewModels.StorageExplorerViewModel vm)
            {
                // A width of exactly 1100 keeps the full layout.
                vm.IsCompactMode = bounds.Width < 1100;
            }
        });
    }
}
