/*
 * Window whose close result reports the user's choice: true when the view model confirms, false
 * when it cancels or the close button is clicked.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using EvvaTix.SaaS.Backup.Agent.UI.ViewModels;

namespace EvvaTix.SaaS.Backup.Agent.UI.Views;

public partial class ThreatDialog : Window
{
    public ThreatDialog()
    {
        InitializeComponent();
    }

    private void CloseButton_Click(object? sender, RoutedEventArgs e)
    {
        Close(false);
    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        // Commands are wired only here, so the DataContext must be a ThreatViewModel before the
        // window opens, or they never close it.
        if (DataContext is ThreatViewModel vm)
        {
            vm.CancelCommand.Subscribe(_ =>
            {
                Close(false);
            });
            vm.ConfirmCommand.Subscribe(_ =>
            {
                Close(true);
            });
        }
    }
}
