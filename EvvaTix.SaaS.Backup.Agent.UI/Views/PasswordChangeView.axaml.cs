using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using System;
using EvvaTix.SaaS.Backup.Agent.UI.ViewModels;

namespace EvvaTix.SaaS.Backup.Agent.UI.Views
{
    public partial class PasswordChangeView : Window
    {
        public PasswordChangeView()
        {
            InitializeComponent();
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            // The handler is attached only here, so DataContext must be set before the window
            // opens.
            if (DataContext is PasswordChangeViewModel vm)
            {
                // ViewModel üzerinden gelen kapanma isteğini dinle
                vm.CloseAction = (result) => {
                    // "Success" becomes the result of the awaited ShowDialog; the caller reads
                    // the new password from the view model.
                    this.Close(result);
                }; 
            }
        }

        public void CloseDialog(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // A null result tells the caller the change was cancelled.
            this.Close(null);
        }
    }
}
