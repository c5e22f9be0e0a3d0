using System;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Agent.UI.Views;
using EvvaTix.SaaS.Backup.Shared.Models;
using ReactiveUI;

namespace EvvaTix.SaaS.Backup.Agent.UI.ViewModels;

/// <summary>
/// The settings page: the SaaS API address and key with their verification, the window's tray
/// behaviour, the storage explorer password, the database dump folder and ransomware detection.
/// Each save reads the stored record again and changes only these fields, so what other pages
/// stored (registration, sync) stays.
/// </summary>
public class SettingsViewModel : ViewModelBase
{
    private readonly DatabaseService _dbService;
    private readonly IAgentIdentityService _identity;

    private string _apiBaseUrl = string.Empty;
    public string ApiBaseUrl { get => _apiBaseUrl; set => this.RaiseAndSetIfChanged(ref _apiBaseUrl, value); }

    /// <summary>
    /// Text rather than a Guid: a half-typed key must not reach a Guid binding, which throws. Text
    /// that is not a key is sent as the empty key, which the server refuses.
    /// </summary>
    private string _apiKey = string.Empty;
    public string ApiKey { get => _apiKey; set => this.RaiseAndSetIfChanged(ref _apiKey, value); }

    private bool _isApiVerified;
    public bool IsApiVerified { get => _isApiVerified; set => this.RaiseAndSetIfChanged(ref _isApiVerified, value); }

    private bool _minimizeToTrayOnClose;
    public bool MinimizeToTrayOnClose { get => _minimizeToTrayOnClose; set => this.RaiseAndSetIfChanged(ref _minimizeToTrayOnClose, value); }

    private bool _isExplorerPasswordProtected;
    public bool IsExplorerPasswordProtected { get => _isExplorerPasswordProtected; set => this.RaiseAndSetIfChanged(ref _isExplorerPasswordProtected, value); }

    private string _globalDatabaseDumpPath = string.Empty;
    public string GlobalDatabaseDumpPath { get => _globalDatabaseDumpPath; set => this.RaiseAndSetIfChanged(ref _globalDatabaseDumpPath, value); }

    private bool _enableRansomwareDetection;
    public bool EnableRansomwareDetection { get => _enableRansomwareDetection; set => this.RaiseAndSetIfChanged(ref _enableRansomwareDetection, value); }

    private bool _isBusy;
    public bool IsBusy { get => _isBusy; set => this.RaiseAndSetIfChanged(ref _isBusy, value); }

    private string _statusMessage = string.Empty;
    public string StatusMessage { get => _statusMessage; set => this.RaiseAndSetIfChanged(ref _statusMessage, value); }

    public ReactiveCommand<Unit, Unit> VerifyApiCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> ChangeExplorerPasswordCommand { get; }

    public SettingsViewModel(DatabaseService dbService, IAgentIdentityService identity)
    {
        _dbService = dbService;
        _identity = identity;
        Load();

        var notBusy = this.WhenAnyValue(x => x.IsBusy, busy => !busy);
        VerifyApiCommand = ReactiveCommand.CreateFromTask(VerifyApiAsync, notBusy);
        SaveCommand = ReactiveCommand.Create(() =>
        {
            Save(s =>
            {
                s.MinimizeToTrayOnClose = MinimizeToTrayOnClose;
                s.IsExplorerPasswordProtected = IsExplorerPasswordProtected;
                s.GlobalDatabaseDumpPath = GlobalDatabaseDumpPath;
                s.EnableRansomwareDetection = EnableRansomwareDetection;
            });
            StatusMessage = "✅ Ayarlar kaydedildi.";
        }, notBusy);
        ChangeExplorerPasswordCommand = ReactiveCommand.CreateFromTask(ChangeExplorerPasswordAsync, notBusy);
    }

    /// <summary>Other pages (registration) change the stored record, so each visit shows it anew.</summary>
    public override void Activate() => Load();

    private void Load()
    {
        var s = _dbService.GetSettings();
        ApiBaseUrl = s.ApiBaseUrl;
        ApiKey = s.ApiKey.ToString();
        IsApiVerified = s.IsApiVerified;
        MinimizeToTrayOnClose = s.MinimizeToTrayOnClose;
        IsExplorerPasswordProtected = s.IsExplorerPasswordProtected;
        GlobalDatabaseDumpPath = s.GlobalDatabaseDumpPath;
        EnableRansomwareDetection = s.EnableRansomwareDetection;
    }

    private void Save(Action<AppSettings> change)
    {
        var settings = _dbService.GetSettings();
        change(settings);
        _dbService.SaveSettings(settings);
    }

    /// <summary>
    /// Stores the address and key, then registers with them. The verification is cleared first,
    /// since EnsureRegisteredAsync hands a verified record back unchecked; a refused key leaves it
    /// cleared and shows the server's reason.
    /// </summary>
    private async Task VerifyApiAsync()
    {
        IsBusy = true;
        StatusMessage = "🌐 API bağlantısı doğrulanıyor...";
        Save(s =>
        {
            s.ApiBaseUrl = ApiBaseUrl.Trim().TrimEnd('/');
            s.ApiKey = Guid.TryParse(ApiKey, out var key) ? key : Guid.Empty;
            s.IsApiVerified = false;
        });
        try
        {
            await _identity.EnsureRegisteredAsync(CancellationToken.None);
            StatusMessage = "✅ API bağlantısı doğrulandı. Cihaz kaydına geçebilirsiniz.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"❌ {ex.Message}";
        }
        finally
        {
            IsApiVerified = _dbService.GetSettings().IsApiVerified;
            IsBusy = false;
        }
    }

    /// <summary>
    /// The password window closes with "Success" once the old password matched and the new one
    /// passed its checks; the new password is then read from its view model and stored.
    /// </summary>
    private async Task ChangeExplorerPasswordAsync()
    {
        var owner = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        if (owner == null) return;

        var vm = new PasswordChangeViewModel(_dbService.GetSettings().ExplorerAccessPassword ?? "");
        if (await new PasswordChangeView { DataContext = vm }.ShowDialog<string?>(owner) != "Success") return;

        Save(s => s.ExplorerAccessPassword = vm.NewPassword);
        StatusMessage = "✅ Gezgin parolası değiştirildi.";
    }
}
