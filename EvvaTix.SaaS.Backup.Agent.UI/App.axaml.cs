using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Security;
using EvvaTix.SaaS.Backup.Agent.UI.Services;
using EvvaTix.SaaS.Backup.Agent.UI.ViewModels;
using EvvaTix.SaaS.Backup.Agent.UI.Views;
using EvvaTix.SaaS.Backup.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace EvvaTix.SaaS.Backup.Agent.UI;

public partial class App : Application
{
    /// <summary>
    /// The program's services; null until the framework initialization has completed.
    /// </summary>
    public static IServiceProvider? ServiceProvider { get; private set; }

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        ServiceProvider = Services().BuildServiceProvider();

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new MainWindow
            {
                DataContext = ServiceProvider.GetRequiredService<MainWindowViewModel>()
            };
            _ = CheckDeviceAsync(desktop);
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// The agent's services, then the window program's own: the dialogs, the update services, the
    /// start-up device check and one instance of each page, so a page keeps its state between visits.
    /// </summary>
    public static IServiceCollection Services() =>
        new ServiceCollection()
            .AddChronoBackupAgent()
            .AddSingleton<IDialogService, DialogService>()
            // Registered after the agent's silent one, so the window program asks the user.
            .AddSingleton<IUserDecisionService, ThreatDialogDecisionService>()
            .AddSingleton<AgentStartupSecurityService>()
            .AddSingleton<UpdateService>()
            .AddSingleton<UpdateOrchestrator>()
            .AddSingleton<UpdateSuccessService>()
            .AddSingleton<DashboardViewModel>()
            .AddSingleton<ReportsViewModel>()
            .AddSingleton<ActiveJobsViewModel>()
            .AddSingleton<PassedJobsViewModel>()
            .AddSingleton<StorageExplorerViewModel>()
            .AddSingleton<DocumentSetsViewModel>()
            .AddSingleton<DatabaseSetsViewModel>()
            .AddSingleton<RegistrationViewModel>()
            .AddSingleton<SettingsViewModel>()
            .AddSingleton<SyncStatusViewModel>()
            .AddSingleton<AboutViewModel>()
            .AddSingleton<MainWindowViewModel>();

    /// <summary>
    /// The start-up device check: a revoked, unauthorized or must-upgrade device is told why and the
    /// program ends; any other failure (server or network unreachable) lets it run offline.
    /// </summary>
    private static async Task CheckDeviceAsync(IClassicDesktopStyleApplicationLifetime desktop)
    {
        try
        {
            await ServiceProvider!.GetRequiredService<AgentStartupSecurityService>().CheckAsync();
        }
        catch (SecurityException ex)
        {
            await ServiceProvider!.GetRequiredService<IDialogService>().ShowErrorAsync("Güvenlik Uyarısı", ex.Message);
            desktop.Shutdown();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Device check skipped, running offline: {ex.Message}");
        }
    }

    private static MainWindow? Main =>
        (Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow as MainWindow;

    private void OnTrayShowClick(object? sender, EventArgs e)
    {
        Main?.Show();
        Main?.Activate();
    }

    /// <summary>
    /// Asks the same question as the window's own exit; only a confirmed exit ends the program.
    /// </summary>
    private void OnTrayExitClick(object? sender, EventArgs e)
    {
        if (Main?.DataContext is MainWindowViewModel vm)
            _ = Main.HandleCloseAsync(vm);
    }
}
