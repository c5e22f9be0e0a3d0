using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using System.Runtime.InteropServices;
using EvvaTix.SaaS.Backup.Agent.UI.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;

namespace EvvaTix.SaaS.Backup.Agent.UI.Views;

/// <summary>
/// Main application window with a custom title bar.
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        ApplyPlatformSpecificTitleBar();
    }

    /// <summary>
    /// macOS'ta native traffic light butonları için header'da sol boşluk bırakır,
    /// Windows/Linux'ta ise sol kontroller hizasında hafif bir iç boşluk uygular.
    /// </summary>
    private void ApplyPlatformSpecificTitleBar()
    {
        var leftHeaderArea = this.FindControl<StackPanel>("LeftHeaderArea");
        var rightHeaderArea = this.FindControl<StackPanel>("RightHeaderArea");
        
        // If either panel is missing, the margins set in the XAML stay in effect.
        if (leftHeaderArea == null || rightHeaderArea == null)
            return;

        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            // macOS'ta sol trafik ışıkları kapladığı için tam taşma
            leftHeaderArea.Margin = new Avalonia.Thickness(80, 0, 0, 0);
            rightHeaderArea.Margin = new Avalonia.Thickness(0, 0, 15, 0);
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // Windows'ta sağdaki native pencere butonları için geniş sağ marj
            leftHeaderArea.Margin = new Avalonia.Thickness(15, 0, 0, 0);
            // The wide right margin leaves room for the native caption buttons, which are drawn
            // over the extended client area.
            rightHeaderArea.Margin = new Avalonia.Thickness(0, 0, 145, 0);
        }
        else
        {
            // Linux
            leftHeaderArea.Margin = new Avalonia.Thickness(15, 0, 0, 0);
            rightHeaderArea.Margin = new Avalonia.Thickness(0, 0, 15, 0);
        }
    }

    /// <summary>
    /// Handles title bar drag for frameless window.
    /// </summary>
    private void OnHeaderPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Trigger standard OS window drag
        BeginMoveDrag(e);
        
        // Handle double-click to maximize/restore
        if (e.ClickCount == 2)
        {
            // BeginMoveDrag has already run for this press, so a double-click both starts a drag
            // and toggles the state.
            if (WindowState == Avalonia.Controls.WindowState.Maximized)
            {
                WindowState = Avalonia.Controls.WindowState.Normal;
            }
            else
            {
                WindowState = Avalonia.Controls.WindowState.Maximized;
            }
        }
    }

    /// <summary>
    /// Custom close button handler.
    /// </summary>
    private void OnCloseButtonClick(object? sender, RoutedEventArgs e)
    {
        // This goes through OnClosing, so it may hide to the tray or ask for confirmation rather
        // than close.
        Close();
    }

    /// <summary>
    /// Toggles between light and dark themes.
    /// </summary>
    private void OnThemeChangeClick(object? sender, RoutedEventArgs e)
    {
        var app = Avalonia.Application.Current;
        if (app != null)
        {
            // Tema aynasını da güncelle ki pencere içi native bileşenler (buton yazıları vb.) adapte olsun
            var newTheme = app.ActualThemeVariant == Avalonia.Styling.ThemeVariant.Dark 
                ? Avalonia.Styling.ThemeVariant.Light 
                : Avalonia.Styling.ThemeVariant.Dark;
            
            app.RequestedThemeVariant = newTheme;
            // The window's own variant takes precedence over the app's, so both must change or the
            // window keeps its old theme.
            RequestedThemeVariant = newTheme;
        }
    }

    /// <summary>
    /// Called when the window is opened.
    /// </summary>
    protected override void OnOpened(System.EventArgs e)
    {
        base.OnOpened(e);
        
        // Mark successful start
        // This throws if App.ServiceProvider is null or the service is not registered.
        App.ServiceProvider!.GetRequiredService<Services.UpdateSuccessService>().MarkSuccess();
    }

    /// <summary>
    /// Called when the window is closing.
    /// </summary>
    protected override void OnClosing(WindowClosingEventArgs e)
    {
        var viewModel = this.DataContext as MainWindowViewModel;

        // Without a MainWindowViewModel, the viewModel closes normally with no tray check or
        // confirmation.
        if (viewModel == null)
        {
            base.OnClosing(e);
            return;
        }
        
        // If minimizing to tray is enabled, hide instead of closing
        if (viewModel.ShouldMinimizeToTray())
        {
            // Hiding keeps the app running in the tray; only a confirmed shutdown ends it.
            e.Cancel = true;
            Hide();
            return;
        }

        // Always cancel default close to show confirmation
        e.Cancel = true;
        
        // Kapatma onayı iste
        _ = HandleCloseAsync(viewModel);
    }

    /// <summary>
    /// Handles close confirmation logic.
    /// </summary>
    internal async System.Threading.Tasks.Task HandleCloseAsync(MainWindowViewModel viewModel)
    {
        var message = "Uygulamadan çıkmak istediğinize emin misiniz?";
        
        // Aktif backup varsa uyarı göster
        if (viewModel.IsBackupRunning)
        {
            message = "⚠️ Aktif yedekleme var! Çıkarsanız işlem durur. Devam etmek istiyor musunuz?";
        }
        
        var result = await ShowConfirmation(message);
        // On No or when the dialog is dismissed, the window stays open, since OnClosing has
        // already cancelled this close.
        if (result == ButtonResult.Yes)
        {
            if (Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
            {
                // Shutdown is used instead of Close because Close would go through OnClosing
                // again, which cancels every close and would ask once more.
                desktop.Shutdown();
            }
        }
    }

    /// <summary>
    /// Shows a localized confirmation dialog using MessageBox.Avalonia.
    /// </summary>
    private async System.Threading.Tasks.Task<ButtonResult> ShowConfirmation(string message)
    {
        var box = MessageBoxManager.GetMessageBoxStandard(
            "Ç I K I Ş",
            message,
            ButtonEnum.YesNo,
            MsBox.Avalonia.Enums.Icon.None,
            null,
            Avalonia.Controls.WindowStartupLocation.CenterScreen
        );

        return await box.ShowAsync();
    }
}
