/*
 * Avalonia window whose layout is loaded from its paired markup by InitializeComponent; the button
 * click handler closes it.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace EvvaTix.SaaS.Backup.Agent.UI.Views;

public partial class BackupResultDialog : Window
{
    public BackupResultDialog()
    {
        InitializeComponent();
    }

    private void CloseButton_Click(object? sender, RoutedEventArgs e)
    {
        Close();
    }
}
