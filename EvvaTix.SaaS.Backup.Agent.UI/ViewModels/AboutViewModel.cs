/*
 * Backs the about screen. On activation it reads the application version from stored settings, and
 * a command checks for an update, asks the user to confirm, then downloads and applies it.
 * IsChecking marks a run in progress and is cleared in finally, so a thrown error still lets the
 * user check again. A missing update, a refusal, a failed apply and an exception each end the run,
 * and only the failure paths show an error dialog.
 */
using System;
using System.Reactive;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Agent.UI.Services;
using ReactiveUI;

namespace EvvaTix.SaaS.Backup.Agent.UI.ViewModels;

public class AboutViewModel : ViewModelBase
{
    private readonly EvvaTix.SaaS.Backup.Agent.UI.Services.UpdateService _updateService;
    private readonly EvvaTix.SaaS.Backup.Agent.UI.Services.IDialogService _dialogService;
    private readonly DatabaseService _databaseService;

    private bool _isChecking;
    private string _appVersion;

    public bool IsChecking
    {
        get => _isChecking;
        set => this.RaiseAndSetIfChanged(ref _isChecking, value);
    }

    public string AppVersion
    {
        get => _appVersion;
        set => this.RaiseAndSetIfChanged(ref _appVersion, value);
    }

    /// <summary>
    /// Rebuilt on every read, so the year follows the current clock rather than the moment the view
    /// model was created.
    /// </summary>
    public string Copyright => $"© {DateTime.Now.Year} EvvaTix SaaS Solutions";

    public ReactiveCommand<Unit, Unit> CheckUpdatesCommand { get; }

    public AboutViewModel(UpdateService updateService, IDialogService dialogService, DatabaseService databaseService)
    {
        _updateService = updateService;
        _dialogService = dialogService;
        _databaseService = databaseService;
        CheckUpdatesCommand = ReactiveCommand.CreateFromTask(ExecuteCheckUpdates);
    }

    public override void Activate()
    {
        base.Activate();
        var settings = _databaseService.GetSettings();
        // Falls back to "1.0.0" when there are no stored settings or the stored version is null.
        AppVersion = settings?.ApplicationVersion ?? "1.0.0";
        Console.WriteLine("About aktif → versiyon güncellendi");
    }

    private async System.Threading.Tasks.Task ExecuteCheckUpdates()
    {
        // Returns at once if a check is already in progress, so a second click never starts a
        // parallel download.
        if (IsChecking) return;
        IsChecking = true;
        try
        {
            bool hasUpdate = await _updateService.CheckAsync();
            if (!hasUpdate)
            {
                await _dialogService.ShowInfoAsync("Güncel", "Yeni sürüm bulunamadı.", 450, 150);
                return;
            }

            bool confirm = await _dialogService.ShowConfirmAsync("Güncelleme", "Yeni sürüm bulundu. Güncellensin mi?", 450, 150);
            // A refusal ends the run quietly, and IsChecking is still reset by finally.
            if (!confirm) return;

            bool ok = await _updateService.DownloadAndApplyAsync();
            if (!ok)
            {
                await _dialogService.ShowErrorAsync("Hata", "Güncelleme başarısız.", 450, 150);
            }
        }
        catch (Exception ex)
        {
            // Any exception from checking, downloading or a dialog is reported by its message
            // alone.
            await _dialogService.ShowErrorAsync("Hata", ex.Message, 450, 150);
        }
        finally
        {
            IsChecking = false;
        }
    }
}
