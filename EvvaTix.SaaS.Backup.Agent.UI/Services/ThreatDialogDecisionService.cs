using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Agent.UI.ViewModels;
using EvvaTix.SaaS.Backup.Agent.UI.Views;
using EvvaTix.SaaS.Backup.Shared.Dtos;

namespace EvvaTix.SaaS.Backup.Agent.UI.Services;

/// <summary>
/// The window program's answer to a threat: ThreatDialog, modal over the main window, on the UI
/// thread. Only "Yine de Devam Et" gives true; closing the dialog any other way gives false.
/// </summary>
public class ThreatDialogDecisionService(IPdfService pdfService, INotificationPublisher notificationPublisher, DatabaseService databaseService) : IUserDecisionService
{
    public Task<bool> ShowThreatDialogAsync(ThreatSummary summary) => Dispatcher.UIThread.InvokeAsync(() =>
    {
        var mainWindow = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        var dialog = new ThreatDialog { DataContext = new ThreatViewModel(summary, pdfService, notificationPublisher, databaseService, false) };
        return dialog.ShowDialog<bool>(mainWindow!);
    });
}
