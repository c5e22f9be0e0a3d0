/*
 * Drives a desktop dashboard for a backup agent. It reads the shared settings store for the
 * background service's heartbeat and progress, and combines that with a check on the OS process
 * list to set a liveness flag and an AgentStatus. It also rebuilds a list of the eight newest
 * backup versions with job names and status labels. Two refresh loops start in the constructor: a
 * System.Timers.Timer that updates only the status fields, and an Rx two-second interval on the UI
 * thread that also refreshes counts and recent backups while monitoring is on and the service is
 * alive. A toggle action either flips the paused flag in settings or tries to launch the service
 * executable.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;

using EvvaTix.SaaS.Backup.Agent.Core.Runtime;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Agent.UI.Services;
using EvvaTix.SaaS.Backup.Agent.UI.Views;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;

using ReactiveUI;

using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Security.Principal;
using System.Runtime.InteropServices;

namespace EvvaTix.SaaS.Backup.Agent.UI.ViewModels;

public class DashboardViewModel : ViewModelBase, IDisposable
{
    private readonly BackupRuntime _runtime;
    private readonly BackupQueryService _queryService;
    private readonly DatabaseService _databaseService;
    private readonly JobStateQueryService _jobStateQuery;
    private readonly JobExecutionCoordinator _coordinator;
    private readonly JobRetryService _retryService;

    /// <summary>
    /// Cleared and refilled in place by LoadRecentBackups, so bindings keep the same collection
    /// instance; it never holds more than eight rows.
    /// </summary>
    public ObservableCollection<RecentJobModel> RecentJobs { get; } = new();

    /// <summary>
    /// Copied from settings.CurrentJobProgress by RefreshStatusAsync, unlike CurrentJobProgress,
    /// which comes from the first running job state.
    /// </summary>
    private int _uploadProgress;
    public int UploadProgress
    {
        get => _uploadProgress;
        set => this.RaiseAndSetIfChanged(ref _uploadProgress, value);
    }

    private string _serviceStatus = "Bilinmiyor";

    public string ServiceStatus
    {
        get => _serviceStatus;
        set => this.RaiseAndSetIfChanged(ref _serviceStatus, value);
    }

    /// <summary>
    /// Written by both RefreshStatusAsync (heartbeat younger than 30 seconds) and RefreshRuntime
    /// (process found and heartbeat within 45 seconds), so its value reflects whichever ran last.
    /// </summary>
    private bool _isAlive;

    public bool IsAlive
    {
        get => _isAlive;
        set => this.RaiseAndSetIfChanged(ref _isAlive, value);
    }

    /// <summary>
    /// Only the Rx interval checks this flag; the timer refresh runs regardless of it.
    /// </summary>
    private bool _isMonitoringEnabled = true;
    public bool IsMonitoringEnabled
    {
        get => _isMonitoringEnabled;
        set => this.RaiseAndSetIfChanged(ref _isMonitoringEnabled, value);
    }


    private readonly IDialogService _dialogService;

    public DashboardViewModel(
        BackupRuntime runtime,
        BackupQueryService queryService,
        DatabaseService databaseService,
        IDialogService dialogService,
        JobStateQueryService jobStateQuery,
        JobExecutionCoordinator jobExecutionCoordinator,
        JobRetryService retryService)
    {
        _runtime = runtime;
        _queryService = queryService;
        _databaseService = databaseService;
        _dialogService = dialogService;
        _jobStateQuery = jobStateQuery;
        _coordinator = jobExecutionCoordinator;
        _retryService = retryService;

        // Each invocation builds a new detail view model sharing this dashboard's services. It
        // opens modally over the main window when the desktop lifetime has one, otherwise as a
        // standalone window.
        OpenDetailCommand = ReactiveCommand.Create<Guid>(jobId =>
        {
            var detailViewModel = new JobDetailViewModel(jobId, _jobStateQuery, _databaseService, _coordinator, _retryService);
            var detailWindow = new JobDetailWindow { DataContext = detailViewModel };

            var owner = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            if (owner != null)
            {
                detailWindow.ShowDialog(owner);
                return;
            }

            detailWindow.Show();
        });

        // Load queries the store synchronously during construction; RefreshStatusAsync is started
        // without the constructor waiting for it.
        Load();
        _ = RefreshStatusAsync();

        // Elapsed fires every 2000 ms on a thread pool thread, and AutoReset keeps it repeating
        // until Deactivate or Dispose stops it.
        _statusTimer = new System.Timers.Timer(2000);
        _statusTimer.Elapsed += async (s, e) => await RefreshStatusAsync();
        _statusTimer.AutoReset = true;
        _statusTimer.Enabled = true;

        // ObserveOn moves ticks to the UI thread. The async lambda means a tick does not wait for
        // the previous tick's refresh. When the service is not alive, only Status is forced to
        // Error, so counts and the recent list keep their last values.
        Observable
            .Interval(TimeSpan.FromSeconds(2))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(async _ =>
            {
                // İzleme aktif değilse UI verisine dokunma ve DB bağlantılarını rahatsız etme
                if (!IsMonitoringEnabled) return;


                await RefreshStatusAsync();

                if (IsAlive)
                {
                    RefreshRuntime();
                    LoadRecentBackups();
                }
                else
                {
                    Status = AgentStatus.Error;
                }
            });
    }
    private readonly System.Timers.Timer _statusTimer;


    private AgentStatus _status = AgentStatus.Healthy;

    private bool _isBusy;
    public bool IsBusy
    {
        get => _isBusy;
        set => this.RaiseAndSetIfChanged(ref _isBusy, value);
    }
    private string _lastBackup = "Mevcut değil";

    public string LastBackup
    {
        get => _lastBackup;
        set => this.RaiseAndSetIfChanged(ref _lastBackup, value);
    }

    private int _totalJobs;
    private int _runningJobs;
    private int _currentJobProgress;

    public int TotalJobs { get => _totalJobs; set => this.RaiseAndSetIfChanged(ref _totalJobs, value); }
    public int RunningJobs { get => _runningJobs; set => this.RaiseAndSetIfChanged(ref _runningJobs, value); }
    public int CurrentJobProgress { get => _currentJobProgress; set => this.RaiseAndSetIfChanged(ref _currentJobProgress, value); }

    public ReactiveCommand<Guid, Unit> OpenDetailCommand { get; }

    public AgentStatus Status
    {
        get => _status;
        set => this.RaiseAndSetIfChanged(ref _status, value);
    }

    public void Load()
    {
        LoadJobs();
        LoadRecentBackups();
        RefreshRuntime();
    }


    /// <summary>
    /// Total is the sum of both job kinds, e.g. 3 database jobs and 2 document jobs give 5.
    /// </summary>
    private void LoadJobs()
    {
        var dbJobs = _databaseService.GetDatabaseJobs();
        var docJobs = _databaseService.GetDocumentJobs();

        TotalJobs = dbJobs.Count + docJobs.Count;
        // Çalışan iş sayacı RefreshRuntime metodunda JobStateQuery ile hesaplanıyor
    }



    /// <summary>
    /// Takes all versions newest first and keeps eight. The list is cleared before the empty check,
    /// so an empty store leaves no rows and the placeholder text in LastBackup.
    /// </summary>
    private void LoadRecentBackups()
    {
        var versions = _queryService.GetBackupVersions()
            .OrderByDescending(x => x.CreatedAtUtc)
            .Take(8) // Son 8 yedeği al
            .ToList();

        RecentJobs.Clear();

        if (!versions.Any())
        {
            LastBackup = "Mevcut değil";
            return;
        }

        // İş isimlerini eşleştirmek için mevcut işleri memory'ye çekelim
        var dbJobs = _databaseService.GetDatabaseJobs();
        var docJobs = _databaseService.GetDocumentJobs();
        var jobStates = _jobStateQuery.GetAll();

        foreach (var v in versions)
        {
            // İş Adı Eşleştirmesi
            string jobName = dbJobs.FirstOrDefault(j => j.Id == v.JobId)?.JobName
                           ?? docJobs.FirstOrDefault(j => j.Id == v.JobId)?.JobName
                           ?? $"Bilinmeyen İş ({v.JobId.ToString().Substring(0, 5)})";

            // Gerçek Durum Mantığı
            var state = jobStates.FirstOrDefault(s => s.JobId == v.JobId);
            // When the job has a current state, that state wins over the version's own
            // IsSuccessful flag. All rows of the same job then show the same label, even an older
            // successful version of a job that is now failing.
            string statusLabel;

            if (state != null)
            {
                statusLabel = state.Status switch
                {
                    BackupJobStatus.Running => "Çalışıyor",
                    BackupJobStatus.Completed => "Başarılı",
                    BackupJobStatus.Failed => "Hatalı",
                    BackupJobStatus.Warning => "Uyarı",
                    _ => "Bilinmiyor"
                };
            }
            else
            {
                // Used only when the job has no state record.
                statusLabel = v.IsSuccessful ? "Başarılı" : "Hatalı";
            }

            RecentJobs.Add(new RecentJobModel
            {
                JobId = v.JobId,
                JobName = jobName,
                BackupTime = v.CreatedAtUtc.ToLocalTime(),
                Status = statusLabel,
                Size = v.TotalOriginalSize
            });
        }

        // Versions are non-empty and sorted newest first here, so this is the latest backup,
        // formatted as day.month.year hours:minutes in local time.
        var last = versions.FirstOrDefault();
        LastBackup = last != null
            ? last.CreatedAtUtc.ToLocalTime().ToString("dd.MM.yyyy HH:mm")
            : "Mevcut değil";


    }

    /// <summary>
    /// Decides Status in order: dead process or stale heartbeat gives Error; paused gives Paused;
    /// otherwise Backing if any state is running, Error if any state failed, else Healthy. Any
    /// exception also ends in Error, with the message written to the console.
    /// </summary>
    private void RefreshRuntime()
    {
        try
        {
            var settings = _databaseService.GetSettings();

            // 1. PROSES KONTROLÜ: Hayatiyetin ilk şartı işletim sisteminde bir process'in var olmasıdır.
            bool processExists = IsServiceProcessRunning();

            // 2. HEARTBEAT KONTROLÜ: Prosesin ruhunu (zamanlayıcısını) süzgeçten geçiriyoruz
            bool heartbeatIsFresh = settings.LastHeartbeat.HasValue &&
                                    settings.LastHeartbeat.Value.ToUniversalTime() >= System.DateTime.UtcNow.AddSeconds(-45);

            IsAlive = processExists && heartbeatIsFresh;

            // --- EĞER ARKA PLAN ÇÖKMÜŞSE VEYA ÖLÜ BİR İSE UI'A KESİN KARAR VER ---
            if (!IsAlive)
            {
                Status = AgentStatus.Error;
                return;
            }

            if (!processExists)
            {
                Status = AgentStatus.Error;
                return;
            }

            if (!heartbeatIsFresh)
            {
                Status = AgentStatus.Error;
                return;
            }

            LoadJobs();
            var dbJobs = _databaseService.GetDatabaseJobs();
            var docJobs = _databaseService.GetDocumentJobs();

            TotalJobs = dbJobs.Count + docJobs.Count;

            // --- HEARTBEAT KONTROLÜ ---
            if (settings.LastHeartbeat?.ToUniversalTime() < DateTime.UtcNow.AddSeconds(-30))
            {
                Status = AgentStatus.Error;
                return;
            }

            // ---- KULLANICI DURDURMUŞSA "DURAKLATILDI" ----
            if (settings.IsServicePaused)
            {
                // Paused also resets the running counter, so the count never shows jobs while the
                // service is paused.
                Status = AgentStatus.Paused;
                RunningJobs = 0;
                return;
            }

            // ---- ÇALIŞAN İŞLER ----
            var running = _jobStateQuery.GetRunning();
            // The running count comes from GetRunning, while the status and progress below come
            // from a separate GetAll call.
            RunningJobs = running.Count;

            var allStates = _jobStateQuery.GetAll();
            if (allStates.Any(x => x.IsRunning))
            {
                Status = AgentStatus.Backing;
            }
            else if (allStates.Any(x => x.Status == BackupJobStatus.Failed))
            {
                Status = AgentStatus.Error;
            }
            else
            {
                Status = AgentStatus.Healthy;
            }

            // Çalışan ilerleme yüzdesi (İlk çalışan iş)
            var runningState = allStates.FirstOrDefault(x => x.IsRunning);
            if (runningState != null)
            {
                CurrentJobProgress = runningState.Progress;
            }
            else
            {
                CurrentJobProgress = 0;
            }


        }
        catch (Exception ex)
        {
            Status = AgentStatus.Error;
            Console.WriteLine($"[DEBUG] Dashboard Refresh Hatası: {ex.Message}");
        }
    }

    /// <summary>
    /// Arayüzden tetiklenen akıllı buton eylemi
    /// </summary>
    public async Task ToggleServiceStatus()
    {
        // Guards against re-entry while a toggle is in progress. The dead-service branch below
        // returns before IsBusy is set, so it is not guarded by it.
        if (IsBusy) return;

        // --- EĞER MOTOR PROSESLERİ ÜZERİNDE AKTİF DEĞİLSE KULLANICIYA YARDIMCI OL ---
        if (!IsAlive)
        {
            await StartServiceProcessPhysically();
            return;
        }

        IsBusy = true;
        try
        {
            var settings = _databaseService.GetSettings();
            // Read, flip and write back the whole settings object, so pausing a running service
            // resumes it on the next click and vice versa.
            settings.IsServicePaused = !settings.IsServicePaused;
            _databaseService.UpdateSettings(settings);

            RefreshRuntime(); // UI'də anında Mavi (Pause) buna geçsin
            // Keeps IsBusy true for 1.5 seconds after the write, so clicks during that time are
            // ignored.
            await Task.Delay(1500);
        }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Resolves the executable next to the running application, with the .exe suffix only on
    /// Windows.
    /// </summary>
    private async Task StartServiceProcessPhysically()
    {
        // İşletim sistemi bazlı beklenen Service sürüm formatı
        string execName = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
            ? "EvvaTix.SaaS.Backup.Agent.Service.exe"
            : "EvvaTix.SaaS.Backup.Agent.Service";

        // Service.exe'nin Agent.UI ile aynı dizinde olma zorunluluğunu sağlayan Mutlak Path
        string servicePath = Path.Combine(AppContext.BaseDirectory, execName);


        // --- YETKİ KONTROLÜ / UYARI YAZMA BÖLÜMÜ ---
        bool isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        // Only Windows checks the Administrator role; other platforms are treated as allowed and
        // go straight to the launch attempt.
        bool isAdmin = !isWindows || new WindowsPrincipal(WindowsIdentity.GetCurrent())
                                            .IsInRole(WindowsBuiltInRole.Administrator);

        if (!isAdmin)
        {
            await _dialogService.ShowInfoAsync(
                title: "Yetki Gerekli",
                message: "Servisi manuel olarak başlatmak için yönetici hakları gereklidir.\n\nLütfen uygulamayı kapatıp 'Yönetici Olarak Çalıştır' seçeneği ile açın veya sistem yöneticinize danışın.",
                550, 200, false);
            return;
        }
        // ------------------------------------------------------

        try
        {
            // A missing file is thrown rather than reported directly, so it reaches the same error
            // dialog as launch failures.
            if (!File.Exists(servicePath))
            {
                throw new FileNotFoundException("Servis dosyası fiziksel olarak mevcut değil.", execName);
            }

            var startInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = servicePath,
                UseShellExecute = true, // Yönetici yetkisi Admin ile koşan UI'a izin veriyorsa child geçer
                CreateNoWindow = true,
                WorkingDirectory = AppContext.BaseDirectory
            };

            if (isWindows)
            {
                // With UseShellExecute on Windows, the runas verb asks the shell to start the
                // process elevated.
                startInfo.Verb = "runas";
            }

            System.Diagnostics.Process.Start(startInfo);

            // Shown as soon as Process.Start returns; whether the service actually comes up is
            // left to later heartbeat checks.
            await _dialogService.ShowInfoAsync(
                title: "İşlem Başlatıldı",
                message: "Servis başlatma komutu başarıyla gönderildi. Sistem 30 saniye içinde çevrimiçi olacaktır.",
                550, 250, false);
        }
        catch (Exception ex)
        {
            var friendlyMsg = "Yedekleme servisi başlatılamadı.";
            var technicalMsg = isWindows
                ? "Yönetici izinlerinizin tam olduğundan ve dosyanın antivirüs tarafından engellenmediğinden emin olun."
                : "Dosyanın çalıştırılabilir (chmod +x) iznine sahip olduğunu kontrol edin.";

            // Adds platform, full path and exception text to the dialog for diagnosis.
            var fullLog = $"------------------------------------------\n[PLATFORM]: {RuntimeInformation.OSDescription}\n[DOSYA]: {servicePath}\n[HATA]: {ex.Message}";

            await _dialogService.ShowErrorAsync(
                title: "Kritik Servis Hatası",
                message: $"{friendlyMsg}\n\n{technicalMsg}\n\n{fullLog}",
                550, 250, false);
        }
    }

    /// <summary>
    /// Matches by process name without extension; each returned handle is disposed, and the array
    /// length still gives the count.
    /// </summary>
    private bool IsServiceProcessRunning()
    {
        // Process name muhakkak .exe'siz ve tam olmalıdır
        var procs = System.Diagnostics.Process.GetProcessesByName("EvvaTix.SaaS.Backup.Agent.Service");
        foreach (var p in procs) p.Dispose();
        return procs.Length > 0;
    }
    /// <summary>
    /// The settings read runs on the thread pool. A null result leaves every status property
    /// unchanged.
    /// </summary>
    private async Task RefreshStatusAsync()
    {
        // Dosya okuma işlemini Task.Run ile background thread'e alıyoruz
        var settings = await Task.Run(() => _databaseService.GetSettings());

        if (settings == null) return;

        UploadProgress = settings.CurrentJobProgress;

        if (settings.LastHeartbeat.HasValue)
        {
            var diff = DateTime.UtcNow - settings.LastHeartbeat.Value.ToUniversalTime();
            // The cutoff is strict: a heartbeat 29.9 seconds old counts as alive, while one 30
            // seconds old counts as stopped.
            IsAlive = diff.TotalSeconds < 30;
            ServiceStatus = IsAlive ? "Çalışıyor" : "Durduruldu";
        }
        else
        {
            IsAlive = false;
            ServiceStatus = "Bağlantı Yok";
        }
    }

    private async void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        await RefreshStatusAsync();
    }
    /// <summary>
    /// Releases only the timer; the Rx interval subscription is not touched here.
    /// </summary>
    public override void Dispose()
    {
        _statusTimer?.Stop();
        _statusTimer?.Dispose();
    }

    /// <summary>
    /// Pauses only the timer; the Rx interval keeps ticking and obeys only IsMonitoringEnabled.
    /// </summary>
    public override void Deactivate()
    {
        _statusTimer?.Stop();
    }

    public override void Activate()
    {
        _statusTimer?.Start();
    }
}

/// <summary>
/// Row shape for the recent backups list, filled by LoadRecentBackups.
/// </summary>
public class RecentJobModel
{
    public string JobName { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public DateTime BackupTime { get; set; }
    public long Size { get; set; }
    public Guid JobId { get; set; }

    /// <summary>
    /// Integer division truncates to whole mebibytes, e.g. 5,767,168 bytes shows as 5 MB, and
    /// anything under 1,048,576 bytes shows as 0 MB.
    /// </summary>
    public string FormattedSize => $"{Size / 1024 / 1024} MB";
    /// <summary>
    /// Keys are the labels produced by LoadRecentBackups; any other label, including the unknown
    /// one, falls through to the default color.
    /// </summary>
    public string StatusColor => Status switch
    {
        "Başarılı" => "#2ECC71",
        "Hatalı" => "#E74C3C",
        "Çalışıyor" => "#F1C40F",
        "Uyarı" => "#E67E22",
        _ => "#95A5A6"
    };
}
