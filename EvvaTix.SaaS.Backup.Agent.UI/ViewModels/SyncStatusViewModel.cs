/*
 * Drives a manual sync of the agent's local database to the cloud and exposes its progress for
 * binding. RunSyncCommand sets IsBackupRunning, clears the log and calls StartSyncProcessAsync.
 * That method copies the live database file to a timestamped snapshot and uploads the snapshot
 * through ITransferEngine. On success it stores the snapshot's MD5 and the sync time in settings.
 * Progress moves through fixed steps of 20, 40, 65 and 100. Failures are caught and shown in the
 * error color and the log, and the snapshot is deleted in every outcome.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reactive;
using System.Threading.Tasks;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Helpers;
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Shared.Models;
using ReactiveUI;

namespace EvvaTix.SaaS.Backup.Agent.UI.ViewModels;

public class SyncStatusViewModel : ViewModelBase
{
    private readonly DatabaseService _databaseService;
    private readonly LocalDbContext _localContext;
    private readonly ITransferEngine _transferEngine;
    /// <summary>
    /// Not readonly because each run replaces it with a fresh read, and a successful transfer saves
    /// the same instance back.
    /// </summary>
    private AppSettings _settings;

    public SyncStatusViewModel(DatabaseService databaseService, LocalDbContext localDbContext, ITransferEngine transferEngine)
    {
        _databaseService = databaseService;
        _localContext = localDbContext;
        _transferEngine = transferEngine;

        RunSyncCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            // StartSyncProcessAsync clears IsBackupRunning in its finally block, so this guard
            // lets a new run start after a failure. StartSyncProcessAsync is public and does not
            // check the flag itself.
            if (IsBackupRunning) return;
            IsBackupRunning = true;
            IsCompleted = false;
            SyncLogs.Clear();
            
            await StartSyncProcessAsync();
        });
    }

    // --- COMMAND VE CONTROLLERLAR ---
    public ReactiveCommand<Unit, Unit> RunSyncCommand { get; }
    // --------------------------------

    // Loglar
    public ObservableCollection<string> SyncLogs { get; } = new ObservableCollection<string>();

    private string _currentOperation = "Hazırlanıyor...";
    public string CurrentOperation
    {
        get => _currentOperation;
        set => this.RaiseAndSetIfChanged(ref _currentOperation, value);
    }

    private double _progressValue;
    public double ProgressValue
    {
        get => _progressValue;
        set => this.RaiseAndSetIfChanged(ref _progressValue, value);
    }

    private bool _isCompleted;
    public bool IsCompleted
    {
        get => _isCompleted;
        set => this.RaiseAndSetIfChanged(ref _isCompleted, value);
    }

    private string _statusColor = "#6264A7";
    public string StatusColor
    {
        get => _statusColor;
        set => this.RaiseAndSetIfChanged(ref _statusColor, value);
    }

    private bool _isBackupRunning;
    public bool IsBackupRunning
    {
        get => _isBackupRunning;
        set => this.RaiseAndSetIfChanged(ref _isBackupRunning, value);
    }

    public async Task StartSyncProcessAsync()
    {
        // Starts empty so the finally block can tell whether a snapshot path was ever built. A
        // failure before that point leaves nothing to delete.
        string shadowFile = string.Empty;

        try
        {
            Log(">>> Senkronizasyon operasyonu başlatıldı.");
            // Settings are read at the start of each run (registration may have stored the tenant
            // since); this instance is updated and saved after a successful transfer.
            _settings = _databaseService.GetSettings();

            // --- ADIM 1: SHADOW COPY OLUŞTURMA ---
            Update("Veritabanı donduruluyor ve snapshot alınıyor...", 20);

            string currentDbPath = _localContext.DatabasePath;
            string shadowDir = _settings.ShadowCopyPath;

            // Example: with ShadowCopyPath blank and the database at /data/agent.db, snapshots go
            // to /data/Shadows.
            if (string.IsNullOrWhiteSpace(shadowDir))
            {
                // Fallback: DB dosyasının yanına Shadow klasörü oluştur
                shadowDir = Path.Combine(Path.GetDirectoryName(currentDbPath)!, "Shadows");
            }

            if (!Directory.Exists(shadowDir)) Directory.CreateDirectory(shadowDir);

            // The name has minute precision. A second run within the same minute reuses the name,
            // and FileMode.Create overwrites the earlier file.
            shadowFile = Path.Combine(shadowDir, $"agent_snap_{DateTime.Now:yyyyMMdd_HHmm}.db");

            // FileShare.ReadWrite lets this read open the database while the application keeps it
            // open for writing. The result is a plain byte copy of the file at that moment.
            using (var sourceStream = new FileStream(currentDbPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var destStream = new FileStream(shadowFile, FileMode.Create, FileAccess.Write))
            {
                await sourceStream.CopyToAsync(destStream);
            }

            Log($"[OK] Snapshot oluşturuldu: {Path.GetFileName(shadowFile)}");

            // --- ADIM 2: JOB CONTEXT HAZIRLAMA VE TRANSFER ---
            Update("Transfer motoru hazırlanıyor...", 40);

            // CancellationToken.None means nothing here can cancel the transfer once it has
            // started.
            var context = new BackupJobContext
            {
                JobId = Guid.NewGuid(), // Bu agent'ın kendi iç iş ID'si
                IsChunkingEnabled = true,
                ChunkThreshold = 10, // Yoğun veriyi hızlı parçalara bölelim
                CancellationToken = System.Threading.CancellationToken.None,
                UseCompression = true,
                EncryptBeforeTransfer = false
            };

            // Transfer Motoru Çağrısı
            Update("Veri parçalanıyor ve buluta akıtılıyor...", 65);

            // The snapshot is uploaded rather than the live database, so the bytes sent match the
            // hash computed after the transfer. The chunks are stored under this tenant and device.
            using (var sourceStream = new FileStream(shadowFile, FileMode.Open, FileAccess.Read))
            {
                var result = await _transferEngine.TransferAsync(
                    sourceStream, context,
                    _settings.TenantId, _settings.TenantIdentifier,
                    _settings.DeviceId, _settings.DeviceFriendlyName,
                    "agentdb"
                );

                // A failed result is turned into an exception, so it goes through the same catch
                // path as I/O errors. The exception carries ErrorMessage or a fallback text.
                if (result.IsSuccess)
                {
                    Log($"[OK] Transfer Tamamlandı. Toplam Parça: {result.TotalChunks}, Yeni Yüklenen: {result.NewChunksUploaded}");

                    // Başarıyı kaydet
                    string finalHash = FileSecurityHelper.CalculateMd5(shadowFile);
                    // The hash comes from the uploaded snapshot, not from the live file, which may
                    // have changed since. Settings are saved only on this path, so LastSyncDate
                    // marks the last successful run.
                    _settings.LastSyncDate = DateTime.Now;
                    _settings.LastConfigHash = finalHash;
                    _databaseService.SaveSettings(_settings);

                    Update("İşlem başarıyla tamamlandı!", 100);
                    StatusColor = "#28A745";
                    Log(">>> Manuel senkronizasyon başarıyla sonlandırıldı.");
                }
                else
                {
                    throw new Exception(result.ErrorMessage ?? "Bilinmeyen bir transfer hatası oluştu.");
                }
            }
        }
        catch (Exception ex)
        {
            // Progress is set to 100 on failure too, so the bar shows the run as finished while
            // the color switches to the error color.
            Update("Hata: Senkronizasyon başarısız!", 100);
            StatusColor = "#DC3545";
            Log($"[KRİTİK HATA] {ex.Message}");
            // Only one level of inner exception is logged; deeper causes are dropped.
            if (ex.InnerException != null) Log($" Detay: {ex.InnerException.Message}");
        }
        finally
        {
            // Shadow kopyayı her durumda temizle
            if (!string.IsNullOrEmpty(shadowFile) && File.Exists(shadowFile))
            {
                // A failed delete is swallowed and leaves the snapshot on disk. The cleanup line
                // is logged only when the delete succeeds.
                try { File.Delete(shadowFile); Log(">>> Geçici dosyalar temizlendi."); }
                catch { /* Log kilitli olabilir, göz ardı et */ }
            }

            // Runs after both success and failure, which re-opens the guard in RunSyncCommand.
            IsCompleted = true;
            IsBackupRunning = false;
        }
    }

    private void Update(string text, double progress)
    {
        CurrentOperation = text;
        ProgressValue = progress;
    }

    private void Log(string msg)
    {
        // Inserting at index 0 puts the newest entry at the top. Entries are timestamped to the
        // second.
        SyncLogs.Insert(0, $"[{DateTime.Now:HH:mm:ss}] {msg}");
    }
}
