/*
 * Drives a two-tab browser over stored backups, one tab for document jobs and one for database
 * jobs, with lock, search, download and delete actions. Choosing a tab loads its jobs unless the
 * explorer is locked. Choosing a job loads one newest header per backup set into BackupVersions
 * and TimelineItems. Choosing a version builds a folder tree from its file entries, or a flat list
 * of the database versions in the same set. Picked nodes collect in SelectedNodes, whose count
 * enables the selection commands, while SelectedVersion enables the set commands. Downloads run
 * one task per item behind a semaphore, add each item's progress into one percentage, write each
 * item to a .tmp file under a Desktop folder before renaming it, and share _downloadCts so
 * CancelDownloadCommand reaches the latest one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Shared.Models;
using ReactiveUI;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvvaTix.SaaS.Backup.Agent.UI.ViewModels;

public class StorageExplorerViewModel : ViewModelBase
{
    private readonly StorageExplorerFileService _fileService;
    private readonly StorageExplorerDatabaseService _databaseService;
    private readonly BackupVersionService _backupService;
    /// <summary>
    /// Read only for settings here: the lock flag taken in the constructor and the stored password
    /// compared in ExecuteUnlock.
    /// </summary>
    private readonly DatabaseService _configService;

    /// <summary>
    /// Tab index: 0 shows document jobs and 1 shows database jobs; ResetAndLoadInitialData treats
    /// every value other than 0 as the database tab.
    /// </summary>
    private int _activeTab;

    public int ActiveTab
    {
        get => _activeTab;
        // The reload below runs on every assignment, even when the index is unchanged, and does
        // nothing while the explorer is locked.
        set
        {
            this.RaiseAndSetIfChanged(ref _activeTab, value);
            this.RaisePropertyChanged(nameof(IsFileTabActive));
            this.RaisePropertyChanged(nameof(IsDbTabActive));

            // Sekmeler değiştiğinde görünen sabit metadata verilerini temizle/yeniden doldur
            ResetAndLoadInitialData();
        }
    }
    public bool IsFileTabActive => ActiveTab == 0;
    public bool IsDbTabActive => ActiveTab == 1;

    private bool _isExplorerAccessLocked;

    private DocumentJob _selectedDocumentJob;

    public DocumentJob SelectedDocumentJob
    {
        get => _selectedDocumentJob;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedDocumentJob, value);
            if (value != null)
            {
                // LoadVersionsForJob fills BackupVersions before it returns, so the lookup below
                // sees this job's headers; a job with no live versions leaves lastRun null and
                // nothing is opened.
                LoadVersionsForJob(value.Id);

                // İş değişince otomatik olarak iş bazlı En Son Snapshot'ı işaretle/aç
                var lastRun = BackupVersions.OrderByDescending(x => x.CreatedAtUtc).FirstOrDefault();
                // Compared exactly as "file", while the SelectedVersion setter lowercases
                // BackupType before matching, so a header typed "File" is listed but not opened
                // here.
                if (lastRun != null && lastRun.BackupType == "file")
                {
                    SelectedVersion = lastRun;
                }
            }
        }
    }

    private DatabaseJob _selectedDatabaseJob;

    public DatabaseJob SelectedDatabaseJob
    {
        get => _selectedDatabaseJob;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedDatabaseJob, value);
            // Unlike the document-job setter, this does not open a header automatically; the user
            // picks one from the list LoadVersionsForJob fills.
            if (value != null)
            {
                // Önce eski görünümü temizle: Üstteki "iş bazlı ZamanÇizgisi" dolu değilse
                // sağdaki içerik paneli peşinen seçmeye kilitlenmemek (Lock) için null set edilir.
                SelectedVersion = null;
                DatabaseFileNodes.Clear();

                // Seçilen iş için zamanlamaları (Gidon/ZamanÇizgisi) hemen bulup listeler
                LoadVersionsForJob(value.Id);
            }
            else
            {
                // A null job empties the version, timeline, tree and search lists without loading
                // anything.
                ClearDetailedViews();
            }
        }
    }

    /// <summary>
    /// Example: three selected nodes give "🔥 3 seçildi"; an empty selection gives an empty string,
    /// so the label shows nothing.
    /// </summary>
    public string SelectedCountText => SelectedNodes.Count > 0 ? $"🔥 {SelectedNodes.Count} seçildi" : "";

    private BackupVersion _selectedVersion;

    public BackupVersion SelectedVersion
    {
        get => _selectedVersion;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedVersion, value);

            // KRİTİK: Sınıra düşme sonrası siyah/eski kalan diskleri temizlememesi için en başta sil
            SelectedNodes.Clear();
            ActiveDetailNode = null;
            FileNodes.Clear();
            DatabaseFileNodes.Clear();

            // Clearing SelectedNodes above fires the CollectionChanged handler, which raises
            // IsAnyNodeSelected, IsVersionSelected and SelectedCountText, so those update even
            // when this early return skips the raises at the end.
            if (value == null) return;

            // BackupType is lowercased, so "File" and "file" both match; a null or unknown type
            // leaves both trees empty.
            switch (value.BackupType?.ToLower())
            {
                case "file":
                    // A file version with no entries keeps the tree empty.
                    if (value.Files != null && value.Files.Any())
                    {
                        LoadFileTree(value.Files);
                    }
                    break;

                case "database":
                    // A database header stands for its whole set: every version of the job with
                    // the same BackupSetId becomes one row, so a set of three versions shows three
                    // rows.
                    var sessionVersions = _backupService.GetBackupVersionsByJobId(value.JobId)
                        .Where(x => x.BackupSetId == value.BackupSetId)
                        .ToList();

                    LoadDatabaseTree(sessionVersions);
                    break;
            }

            this.RaisePropertyChanged(nameof(IsVersionSelected));
            this.RaisePropertyChanged(nameof(IsAnyNodeSelected));
            this.RaisePropertyChanged(nameof(SelectedCountText));
        }
    }

    public bool IsAnyNodeSelected => SelectedNodes.Count > 0;

    public ObservableCollection<DocumentJob> DocumentJobs { get; } = new();
    public ObservableCollection<DatabaseJob> DatabaseJobs { get; } = new();
    public ObservableCollection<BackupVersion> BackupVersions { get; } = new();
    /// <summary>
    /// Filled with the same set headers as BackupVersions, then replaced by one file's history
    /// whenever LoadFileTimeline runs.
    /// </summary>
    public ObservableCollection<BackupVersion> TimelineItems { get; } = new();
    public ObservableCollection<StorageNode> FileNodes { get; } = new();
    public ObservableCollection<StorageNode> DatabaseFileNodes { get; } = new();
    /// <summary>
    /// Nodes the user has picked; its count gates the selection commands, and its CollectionChanged
    /// handler keeps ActiveDetailNode and the derived flags current.
    /// </summary>
    public ObservableCollection<StorageNode> SelectedNodes { get; } = new();
    /// <summary>
    /// Flat hits from ExecuteSearch, each carrying the VersionId it was found in.
    /// </summary>
    public ObservableCollection<StorageNode> SearchResults { get; } = new();

    private StorageNode _activeDetailNode;

    /// <summary>
    /// Node shown in the detail pane; set from SelectedFile, SelectedDatabase or the newest
    /// addition to SelectedNodes, and cleared when the selection empties.
    /// </summary>
    public StorageNode ActiveDetailNode
    {
        get => _activeDetailNode;
        set => this.RaiseAndSetIfChanged(ref _activeDetailNode, value);
    }

    private StorageNode _selectedFile;

    public StorageNode SelectedFile
    {
        get => _selectedFile;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedFile, value);
            if (value != null)
            {
                ActiveDetailNode = value;
                // Folders update the detail pane only; the timeline is reloaded just for files, so
                // it keeps the last file's history while a folder is shown.
                if (!value.IsFolder)
                {
                    LoadFileTimeline(value);
                }
            }
        }
    }

    private StorageNode _selectedDatabase;

    public StorageNode SelectedDatabase
    {
        get => _selectedDatabase;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedDatabase, value);
            if (value != null)
            {
                ActiveDetailNode = value;
            }
        }
    }

    private string _searchText = "";

    public string SearchText
    {
        get => _searchText;
        set => this.RaiseAndSetIfChanged(ref _searchText, value);
    }

    /// <summary>
    /// Gates ResetAndLoadInitialData: while true nothing is loaded. The constructor sets the field
    /// directly from settings, without a change notification.
    /// </summary>
    public bool IsExplorerAccessLocked
    {
        get => _isExplorerAccessLocked;
        set => this.RaiseAndSetIfChanged(ref _isExplorerAccessLocked, value);
    }

    private string _inputPassword = string.Empty;

    public string InputPassword
    {
        get => _inputPassword;
        set => this.RaiseAndSetIfChanged(ref _inputPassword, value);
    }

    private string _errorMessage = string.Empty;

    public string ErrorMessage
    {
        get => _errorMessage;
        set => this.RaiseAndSetIfChanged(ref _errorMessage, value);
    }

    public bool IsFileSelected => SelectedFile != null && !SelectedFile.IsFolder;
    public bool IsVersionSelected => SelectedVersion != null;

    private bool _isDownloading;

    public bool IsDownloading
    {
        get => _isDownloading;
        set => this.RaiseAndSetIfChanged(ref _isDownloading, value);
    }

    private double _progress;

    public double Progress
    {
        get => _progress;
        set => this.RaiseAndSetIfChanged(ref _progress, value);
    }

    private string _statusText = "";

    public string StatusText
    {
        get => _statusText;
        set => this.RaiseAndSetIfChanged(ref _statusText, value);
    }

    private bool _isCompactMode;

    public bool IsCompactMode
    {
        get => _isCompactMode;
        set => this.RaiseAndSetIfChanged(ref _isCompactMode, value);
    }

    // ReactiveCommands
    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

    public ReactiveCommand<Unit, Unit> SearchCommand { get; }
    public ReactiveCommand<BackupVersion, Unit> DownloadFileSetCommand { get; }
    public ReactiveCommand<BackupVersion, Unit> DownloadDatabaseSetCommand { get; }
    public ReactiveCommand<Unit, Unit> DownloadSelectedFilesCommand { get; }
    public ReactiveCommand<Unit, Unit> DownloadSelectedDatabasesCommand { get; }

    public ReactiveCommand<BackupVersion, Unit> DeleteFileSetCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteSelectedFilesCommand { get; }
    public ReactiveCommand<BackupVersion, Unit> DeleteDatabaseSetCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteSelectedDatabasesCommand { get; }

    public ReactiveCommand<Unit, Unit> UnlockCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelDownloadCommand { get; }

    /// <summary>
    /// Token source of the most recent download. Each download replaces it, so
    /// CancelDownloadCommand reaches only the latest one; it is null before any download and after
    /// its owner finishes.
    /// </summary>
    private CancellationTokenSource? _downloadCts;

    // Respect CPU free cores: Do not consume all cores so the OS and user remains responsive
    private readonly SemaphoreSlim _downloadLimiter = new SemaphoreSlim(3);

    public StorageExplorerViewModel(StorageExplorerFileService fileService, StorageExplorerDatabaseService databaseService,
        BackupVersionService backupService, DatabaseService configService)
    {
        _fileService = fileService;
        _databaseService = databaseService;
        _backupService = backupService;
        _configService = configService;

        UnlockCommand = ReactiveCommand.Create(ExecuteUnlock);

        // --- TAM HAYAT EYLEMLERİ ---
        RefreshCommand = ReactiveCommand.Create(ResetAndLoadInitialData);
        SearchCommand = ReactiveCommand.Create(ExecuteSearch);

        // SelectedNodes raises PropertyChanged for Count on add, remove and clear, so this stream
        // turns true at the first selection and false when the list empties.
        var hasSelectedNodes = this.WhenAnyValue(x => x.SelectedNodes.Count).Select(count => count > 0);
        var hasSelectedVersion = this.WhenAnyValue(x => x.IsVersionSelected);

        // Paralel Komutların Bağlanması
        DownloadFileSetCommand = ReactiveCommand.CreateFromTask<BackupVersion>(ExecuteDownloadFileSet,
            hasSelectedVersion);
        DownloadDatabaseSetCommand = ReactiveCommand.CreateFromTask<BackupVersion>(ExecuteDownloadDatabaseSet,
            hasSelectedVersion);
        DownloadSelectedFilesCommand = ReactiveCommand.CreateFromTask(ExecuteDownloadSelectedFiles, hasSelectedNodes);
        DownloadSelectedDatabasesCommand =
            ReactiveCommand.CreateFromTask(ExecuteDownloadSelectedDatabases, hasSelectedNodes);
        
        // Failures of the async commands become the status text; subscribing also keeps ReactiveUI
        // from passing them to its default exception handler.
        DownloadFileSetCommand.ThrownExceptions.Subscribe(ex => StatusText = ex.Message);
        DownloadDatabaseSetCommand.ThrownExceptions.Subscribe(ex => StatusText = ex.Message);
        DownloadSelectedFilesCommand.ThrownExceptions.Subscribe(ex => StatusText = ex.Message);
        DownloadSelectedDatabasesCommand.ThrownExceptions.Subscribe(ex => StatusText = ex.Message);

        DeleteFileSetCommand = ReactiveCommand.CreateFromTask<BackupVersion>(ExecuteDeleteFileSet,
            hasSelectedVersion);
        DeleteDatabaseSetCommand = ReactiveCommand.CreateFromTask<BackupVersion>(ExecuteDeleteDatabaseSet,
            hasSelectedVersion);
        DeleteSelectedFilesCommand = ReactiveCommand.CreateFromTask(ExecuteDeleteSelectedFiles, hasSelectedNodes);
        DeleteSelectedDatabasesCommand = ReactiveCommand.CreateFromTask(ExecuteDeleteSelectedDatabases, hasSelectedNodes);
        
        DeleteFileSetCommand.ThrownExceptions.Subscribe(ex => StatusText = ex.Message);
        DeleteDatabaseSetCommand.ThrownExceptions.Subscribe(ex => StatusText = ex.Message);
        DeleteSelectedFilesCommand.ThrownExceptions.Subscribe(ex => StatusText = ex.Message);
        DeleteSelectedDatabasesCommand.ThrownExceptions.Subscribe(ex => StatusText = ex.Message);

        // Only signals the token; a running download notices it at its next semaphore wait, at its
        // explicit check, or wherever the service call observes the token.
        CancelDownloadCommand = ReactiveCommand.Create(() => _downloadCts?.Cancel());

        // Raises the derived selection flags on every count change, alongside the
        // CollectionChanged handler below.
        this.WhenAnyValue(x => x.SelectedNodes.Count)
            .Subscribe(_ => CheckSelectionStatus());

        SelectedNodes.CollectionChanged += (s, e) =>
        {
            // Only the first item of an add becomes the detail node; removals and resets skip this
            // block.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems?.Count > 0)
            {
                if (e.NewItems[0] is StorageNode node)
                {
                    ActiveDetailNode = node;

                    // The added node is passed on: SelectedFile may still hold the previous one here.
                    if (ActiveTab == 0 && !node.IsFolder)
                    {
                        LoadFileTimeline(node);
                    }
                }
            }

            // Any change that leaves the selection empty, Clear included, drops the detail node.
            if (SelectedNodes.Count == 0)
            {
                ActiveDetailNode = null;
            }

            this.RaisePropertyChanged(nameof(IsAnyNodeSelected));
            this.RaisePropertyChanged(nameof(IsVersionSelected));
            this.RaisePropertyChanged(nameof(SelectedCountText));
        };

        // Kilit durumunu ayarlardan al
        var settings = _configService.GetSettings();
        _isExplorerAccessLocked = settings.IsExplorerPasswordProtected;

        ResetAndLoadInitialData();
    }

    public override void Activate()
    {
        base.Activate();
    }

    private void ResetAndLoadInitialData()
    {
        // Returns before clearing, so while locked the lists keep whatever they held.
        if (IsExplorerAccessLocked) return;

        // Both job lists and all detail views are emptied first, so switching tabs never leaves
        // the other tab's jobs or nodes on screen.
        DocumentJobs.Clear();
        DatabaseJobs.Clear();
        ClearDetailedViews();

        // A null result from either service leaves the list empty instead of failing.
        if (ActiveTab == 0)
        {
            var jobs = _fileService.GetDocumentJobs();
            if (jobs != null)
                foreach (var job in jobs) DocumentJobs.Add(job);
        }
        else
        {
            var jobs = _databaseService.GetDatabaseJobs();
            if (jobs != null)
                foreach (var job in jobs) DatabaseJobs.Add(job);
        }
    }

    private void LoadVersionsForJob(Guid jobId)
    {
        // Clears all detail lists first, so a job with no live versions shows an empty header
        // list.
        ClearDetailedViews();

        // Versions flagged IsDeleted are dropped before grouping.
        var allVersions = _backupService.GetBackupVersionsByJobId(jobId)
                          .Where(x => !x.IsDeleted)
                          .ToList();
        if (!allVersions.Any()) return;

        // Her sınıra 1 kez indirgeyerek sadece en son taramayı üst panele koyar
        var sortedSetHeaders = allVersions
            .GroupBy(v => v.BackupSetId)
            .Select(group => group.OrderByDescending(x => x.CreatedAtUtc).First()) 
            .OrderByDescending(x => x.CreatedAtUtc)
            .ToList();

        // Each header is the newest version of its set, and sets are ordered newest first.
        // Example: set A with versions at 10:00 and 10:05 and set B at 11:00 give B at 11:00, then
        // A at 10:05.
        foreach (var header in sortedSetHeaders)
        {
            BackupVersions.Add(header);
            TimelineItems.Add(header);
        }
    }

    private void ExecuteSearch()
    {
        // Blank or whitespace text returns before clearing, so the previous results stay.
        if (string.IsNullOrWhiteSpace(SearchText)) return;
        SearchResults.Clear();

        var results = _backupService.SearchFiles(SearchText);
        foreach (var res in results)
        {
            // Each hit becomes a flat node; Name is the last segment of RelativePath, so
            // "docs/a.txt" shows as "a.txt" while FullPath keeps the whole path.
            SearchResults.Add(new StorageNode
            {
                Name = Path.GetFileName(res.File.RelativePath),
                FullPath = res.File.RelativePath,
                File = res.File,
                VersionId = res.Version.Id,
                Size = res.File.Size
            });
        }
    }

    private void LoadFileTimeline(StorageNode? node)
    {
        // Cleared before the null check, so a node without a File entry leaves an empty timeline
        // instead of a stale one.
        TimelineItems.Clear();
        if (node?.File == null) return;

        try
        {
            var timeline = _backupService.GetFileTimeline(node.File.RelativePath);
            if (timeline != null)
                foreach (var item in timeline) TimelineItems.Add(item);
        }
        catch (Exception ex)
        {
            // Lookup failures are written to the console and swallowed; the timeline then holds
            // whatever was added before the throw.
            Console.WriteLine($"Hata: {ex.Message}");
        }
    }
    
    /// <summary>
    /// Downloads every file entry of the given version into
    /// Desktop/ChronoBackup/FileSet_{BackupSetId}, keeping each entry's relative folders;
    /// SpecialFolderOption.Create makes the Desktop folder if it is missing.
    /// </summary>
    private async Task ExecuteDownloadFileSet(BackupVersion? version)
    {
        if (version == null)
            return;

        _downloadCts = new CancellationTokenSource();
        var ct = _downloadCts.Token;

        var baseFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.Desktop, Environment.SpecialFolderOption.Create),
            "ChronoBackup",
            $"FileSet_{version.BackupSetId}"
        );

        Directory.CreateDirectory(baseFolder);

        var files = version.Files ?? new List<FileEntry>();

        // The total is the sum of all chunk sizes over all entries and is the percentage's
        // denominator; a zero total keeps the percentage at 0.
        var totalBytes = files.Sum(f => f.Chunks.Sum(c => c.Size));
        long downloaded = 0;

        IsDownloading = true;
        Progress = 0;
        StatusText = "Downloading file set...";

        // Paralellik: CPU kaynaklarını kısıtla
        var parallelism = Math.Max(Environment.ProcessorCount - 1, 1);
        var semaphore = new SemaphoreSlim(parallelism);

        try
        {
            // Select is lazy; the tasks start when Task.WhenAll enumerates them below. Each first
            // waits for a semaphore slot, and a cancelled wait throws instead of taking a slot.
            var tasks = files.Select(async (file) =>
            {
                await semaphore.WaitAsync(ct);
                try
                {
                    ct.ThrowIfCancellationRequested();

                    long lastReported = 0;

                    // Each report carries this file's cumulative byte count, and the delta turns
                    // it into an increment of the shared total. Example: reports of 100 then 250
                    // add 100 and 150, and with 1,000 bytes in total the bar reads 25.0%.
                    var progress = new Progress<long>(bytes =>
                    {
                        var delta = bytes - lastReported;
                        lastReported = bytes;

                        Interlocked.Add(ref downloaded, delta);

                        Progress = totalBytes == 0
                            ? 0
                            : (double)downloaded / totalBytes * 100;

                        StatusText = $"Downloading file set... {Progress:0.0}%";
                    });

                    // Forward slashes in stored paths become the local separator before the path
                    // is resolved and checked against baseFolder.
                    var safeRelativePath =
                        file.RelativePath.Replace('/', Path.DirectorySeparatorChar);

                    var finalPath = ResolvePathWithinFolder(baseFolder, safeRelativePath);

                    var targetDir = Path.GetDirectoryName(finalPath);
                    if (!Directory.Exists(targetDir))
                        Directory.CreateDirectory(targetDir!);

                    // A name already on disk is not overwritten: "report.pdf" becomes
                    // "report_<ticks>.pdf" in the same folder, using the tick count of the current
                    // local time.
                    if (File.Exists(finalPath))
                    {
                        var filename = Path.GetFileNameWithoutExtension(finalPath);
                        var extension = Path.GetExtension(finalPath);
                        var newFilename = $"{filename}_{DateTime.Now.Ticks}{extension}";
                        finalPath = Path.Combine(targetDir!, newFilename);
                    }

                    // The data is written under a .tmp name and renamed only after the service
                    // call returns, so the final name appears only for finished files.
                    var tempPath = finalPath + ".tmp";

                    await _fileService.DownloadFileAsync(
                        version.TenantId,
                        version.TenantIdentifier,
                        version.DeviceId,
                        version.DeviceFriendlyName,
                        file,
                        tempPath,
                        progress,
                        ct
                    );

                    // Overwrite is true, so a file that reached finalPath after the existence
                    // check is replaced.
                    File.Move(tempPath, finalPath, true);
                }
                finally
                {
                    // Released in finally so a failed or cancelled file frees its slot for the
                    // others.
                    semaphore.Release();
                }
            });

            // If any file throws, WhenAll throws once all tasks have finished, skipping the two
            // status lines below; the finally block still runs.
            await Task.WhenAll(tasks);

            // Reached only when no task threw, so "Cancelled" shows only if cancellation came
            // after every file had finished.
            StatusText = ct.IsCancellationRequested ? "Cancelled" : "Completed";
            Progress = 100;
        }
        finally
        {
            // This runs on success, failure and cancel alike. _downloadCts is cleared, when no
            // other download has replaced it, so a later cancel does nothing, and the status stays
            // visible for 1.5 s before it is wiped.
            IsDownloading = false;
            if (_downloadCts?.Token == ct) _downloadCts = null;
            await Task.Delay(1500);
            StatusText = "";
        }
    }

    /// <summary>
    /// Downloads the selected file nodes of SelectedVersion into Desktop/ChronoBackup/{document job
    /// name}. Folders and nodes without a File entry are skipped, and an empty result returns
    /// before any state changes.
    /// </summary>
    private async Task ExecuteDownloadSelectedFiles()
    {
        var selectedFiles = SelectedNodes
            .Where(n => !n.IsFolder && n.File != null)
            .ToList();

        if (!selectedFiles.Any())
            return;

        _downloadCts = new CancellationTokenSource();
        var ct = _downloadCts.Token;

        IsDownloading = true;
        Progress = 0;
        StatusText = "Downloading selected files...";

        var baseFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.Desktop, Environment.SpecialFolderOption.Create),
            "ChronoBackup",
            SelectedDocumentJob.JobName
        );

        Directory.CreateDirectory(baseFolder);

        // The null-forgiving operator is backed by the filter above, which kept only nodes with a
        // File.
        var totalBytes = selectedFiles.Sum(n =>
            n.File!.Chunks.Sum(c => c.Size));
        // SelectedVersion is read once at the start, so a selection change during the download
        // does not reach later files.
        var selectedVersion = SelectedVersion;

        long downloaded = 0;

        // Paralellik: CPU kaynaklarını kısıtla
        var parallelism = Math.Max(Environment.ProcessorCount - 1, 1);
        var semaphore = new SemaphoreSlim(parallelism);

        try
        {
            var tasks = selectedFiles.Select(async (node) =>
            {
                await semaphore.WaitAsync(ct);
                try
                {
                    ct.ThrowIfCancellationRequested();

                    long lastReported = 0;

                    var progress = new Progress<long>(bytes =>
                    {
                        var delta = bytes - lastReported;
                        lastReported = bytes;

                        Interlocked.Add(ref downloaded, delta);

                        Progress = totalBytes == 0
                            ? 0
                            : (double)downloaded / totalBytes * 100;

                        StatusText = $"Downloading selected files... {Progress:0.0}%";
                    });

                    var safeRelativePath =
                        node.File!.RelativePath.Replace('/', Path.DirectorySeparatorChar);

                    // Same path check, rename-on-clash and temp-file steps as the file-set
                    // download.
                    var finalPath = ResolvePathWithinFolder(baseFolder, safeRelativePath);

                    var targetDir = Path.GetDirectoryName(finalPath);
                    if (!Directory.Exists(targetDir))
                        Directory.CreateDirectory(targetDir!);

                    if (File.Exists(finalPath))
                    {
                        var filename = Path.GetFileNameWithoutExtension(finalPath);
                        var extension = Path.GetExtension(finalPath);
                        var newFilename = $"{filename}_{DateTime.Now.Ticks}{extension}";
                        finalPath = Path.Combine(targetDir!, newFilename);
                    }

                    var tempPath = finalPath + ".tmp";

                    // Tenant and device fields come from the version captured above, not from each
                    // node's VersionId.
                    await _fileService.DownloadFileAsync(
                        selectedVersion.TenantId,
                        selectedVersion.TenantIdentifier,
                        selectedVersion.DeviceId,
                        selectedVersion.DeviceFriendlyName,
                        node.File,
                        tempPath,
                        progress,
                        ct
                    );

                    File.Move(tempPath, finalPath, true);
                }
                finally
                {
                    semaphore.Release();
                }
            });

            await Task.WhenAll(tasks);

            StatusText = ct.IsCancellationRequested ? "Cancelled" : "Completed";
            Progress = 100;
        }
        finally
        {
            IsDownloading = false;
            if (_downloadCts?.Token == ct) _downloadCts = null;
            await Task.Delay(1500);
            StatusText = "";
        }
    }


    
    /// <summary>
    /// Downloads every version that shares the header's BackupSetId into
    /// Desktop/ChronoBackup/DbSet_{BackupSetId}, one file per version, named by OriginalFileName.
    /// </summary>
    private async Task ExecuteDownloadDatabaseSet(BackupVersion? version)
    {
        if (version == null) return;

        _downloadCts = new CancellationTokenSource();
        var ct = _downloadCts.Token;

        var baseFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.Desktop, Environment.SpecialFolderOption.Create),
            "ChronoBackup",
            $"DbSet_{version.BackupSetId}"
        );

        Directory.CreateDirectory(baseFolder);

        // The header only identifies the set; the files and sizes come from the session list
        // fetched here.
        var sessionVersions = _backupService.GetBackupVersionsByJobId(version.JobId)
            .Where(x => x.BackupSetId == version.BackupSetId)
            .ToList();

        var totalBytes = sessionVersions.Sum(v => v.Chunks.Sum(c => c.Size));
        long downloaded = 0;

        IsDownloading = true;
        Progress = 0;
        StatusText = "Downloading database set...";

        var parallelism = Math.Max(Environment.ProcessorCount - 1, 1);
        var semaphore = new SemaphoreSlim(parallelism);

        try
        {
            var tasks = sessionVersions.Select(async (v) =>
            {
                await semaphore.WaitAsync(ct);
                try
                {
                    ct.ThrowIfCancellationRequested();

                    long lastReported = 0;

                    var progress = new Progress<long>(bytes =>
                    {
                        var delta = bytes - lastReported;
                        lastReported = bytes;

                        Interlocked.Add(ref downloaded, delta);

                        Progress = totalBytes == 0
                            ? 0
                            : (double)downloaded / totalBytes * 100;

                        StatusText = $"Downloading database set... {Progress:0.0}%";
                    });

                    var safeRelativePath =
                        v.OriginalFileName.Replace('/', Path.DirectorySeparatorChar);

                    var finalPath = ResolvePathWithinFolder(baseFolder, safeRelativePath);

                    var targetDir = Path.GetDirectoryName(finalPath);
                    if (!Directory.Exists(targetDir))
                        Directory.CreateDirectory(targetDir!);

                    if (File.Exists(finalPath))
                    {
                        var filename = Path.GetFileNameWithoutExtension(finalPath);
                        var extension = Path.GetExtension(finalPath);
                        var newFilename = $"{filename}_{DateTime.Now.Ticks}{extension}";
                        finalPath = Path.Combine(targetDir!, newFilename);
                    }

                    var tempPath = finalPath + ".tmp";

                    // The whole version is handed to the database service, together with the temp
                    // path, progress reporter and token.
                    await _databaseService.DownloadDatabaseAsync(
                        v,
                        tempPath,
                        progress,
                        ct
                    );

                    File.Move(tempPath, finalPath, true);
                }
                finally
                {
                    semaphore.Release();
                }
            });

            await Task.WhenAll(tasks);

            StatusText = ct.IsCancellationRequested ? "Cancelled" : "Completed";
            Progress = 100;
        }
        finally
        {
            IsDownloading = false;
            if (_downloadCts?.Token == ct) _downloadCts = null;
            await Task.Delay(1500);
            StatusText = "";
        }
    }

    /// <summary>
    /// Downloads the versions behind the selected database nodes into
    /// Desktop/ChronoBackup/{database job name}.
    /// </summary>
    private async Task ExecuteDownloadSelectedDatabases()
    {
        var selectedNodes = SelectedNodes.ToList();
        if (!selectedNodes.Any()) return;

        _downloadCts = new CancellationTokenSource();
        var ct = _downloadCts.Token;

        IsDownloading = true;
        Progress = 0;
        StatusText = "Downloading selected databases...";

        var baseFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.Desktop, Environment.SpecialFolderOption.Create),
            "ChronoBackup",
            SelectedDatabaseJob.JobName
        );
        
        Directory.CreateDirectory(baseFolder);

        // Each node is matched by VersionId against the versions of SelectedVersion's job; nodes
        // with no match are dropped by the null filter and add nothing to the total.
        var selectedVersions = selectedNodes
            .Select(node => _backupService.GetBackupVersionsByJobId(SelectedVersion.JobId)
                .FirstOrDefault(x => x.Id == node.VersionId))
            .Where(v => v != null)
            .ToList();

        var totalBytes = selectedVersions.Sum(v => v.Chunks.Sum(c => c.Size));
        long downloaded = 0;

        var parallelism = Math.Max(Environment.ProcessorCount - 1, 1);
        var semaphore = new SemaphoreSlim(parallelism);

        try
        {
            var tasks = selectedVersions.Select(async (v) =>
            {
                await semaphore.WaitAsync(ct);
                try
                {
                    ct.ThrowIfCancellationRequested();

                    long lastReported = 0;

                    var progress = new Progress<long>(bytes =>
                    {
                        var delta = bytes - lastReported;
                        lastReported = bytes;

                        Interlocked.Add(ref downloaded, delta);

                        Progress = totalBytes == 0
                            ? 0
                            : (double)downloaded / totalBytes * 100;

                        StatusText = $"Downloading selected databases... {Progress:0.0}%";
                    });

                    // OriginalFileName is resolved as stored, without the slash conversion the
                    // other downloads apply.
                    var finalPath = ResolvePathWithinFolder(baseFolder, v.OriginalFileName);

                    // On a clash, the new name keeps the stem and extension of OriginalFileName
                    // and is placed directly in baseFolder.
                    if (File.Exists(finalPath))
                    {
                        var filename = Path.GetFileNameWithoutExtension(v.OriginalFileName);
                        var extension = Path.GetExtension(v.OriginalFileName);
                        var newFilename = $"{filename}_{DateTime.Now.Ticks}{extension}";
                        finalPath = Path.Combine(baseFolder, newFilename);
                    }

                    var tempPath = finalPath + ".tmp";

                    await _databaseService.DownloadDatabaseAsync(
                        v,
                        tempPath,
                        progress,
                        ct
                    );

                    File.Move(tempPath, finalPath, true);
                }
                finally
                {
                    semaphore.Release();
                }
            });

            await Task.WhenAll(tasks);

            StatusText = ct.IsCancellationRequested ? "Cancelled" : "Completed";
            Progress = 100;
        }
        finally
        {
            IsDownloading = false;
            if (_downloadCts?.Token == ct) _downloadCts = null;
            await Task.Delay(1500);
            StatusText = "";
        }
    }

    /// <summary>
    /// Deletes the whole set of the given version, then reloads the headers of the current job.
    /// </summary>
    private async Task ExecuteDeleteFileSet(BackupVersion? version)
    {
        if (version == null) return;
        await DeleteSetAsync(version);
        RefreshAndCleanupAfterDelete();
    }

    /// <summary>
    /// Works from SelectedNodes, the selection that enables the command. Files are deleted one at
    /// a time, so a failure stops the rest and skips the refresh.
    /// </summary>
    private async Task ExecuteDeleteSelectedFiles()
    {
        var selectedFiles = SelectedNodes
            .Where(n => !n.IsFolder && n.File != null)
            .ToList();

        foreach (var node in selectedFiles)
        {
            // SelectedVersion is read on each pass; while it is null, the node's deletion is
            // skipped.
            var version = SelectedVersion;
            if (version != null)
            {
                // Veritabanı üzerinden dosyayı kalıcı sil
                await _fileService.DeleteFileAsync(version, node.File);
            }
        }

        RefreshAndCleanupAfterDelete();
    }

    private async Task ExecuteDeleteDatabaseSet(BackupVersion? version)
    {
        if (version == null) return;
        await DeleteSetAsync(version);
        RefreshAndCleanupAfterDelete();
    }

    /// <summary>
    /// Deletes every version of the job that shares the BackupSetId, releasing its chunk references
    /// and collecting the chunks left unused.
    /// </summary>
    private async Task DeleteSetAsync(BackupVersion version)
    {
        // Versions are deleted one after another; an exception stops the loop, leaves later
        // versions in place and skips the caller's refresh.
        foreach (var v in _backupService.GetBackupVersionsByJobId(version.JobId).Where(x => x.BackupSetId == version.BackupSetId))
            await _backupService.DeleteBackupVersionAsync(v.Id, v.TenantId, v.TenantIdentifier, v.DeviceId, v.DeviceFriendlyName);
    }

    /// <summary>
    /// Deletes the versions behind the selected database nodes, found by VersionId in
    /// SelectedVersion's job. Unmatched nodes are skipped, and deletions run one at a time.
    /// </summary>
    private async Task ExecuteDeleteSelectedDatabases()
    {
        var selectedNodes = SelectedNodes.ToList();

        foreach (var node in selectedNodes)
        {
            var version = _backupService.GetBackupVersionsByJobId(SelectedVersion.JobId)
                .FirstOrDefault(x => x.Id == node.VersionId);

            if (version != null)
            {
                await _databaseService.DeleteDatabaseBackupAsync(version);
            }
        }

        RefreshAndCleanupAfterDelete();
    }
    
    /// <summary>
    /// Empties the five lists derived from a job; SelectedNodes, SelectedVersion and the job
    /// selections are left as they are.
    /// </summary>
    private void ClearDetailedViews()
    {
        BackupVersions.Clear();
        TimelineItems.Clear();
        FileNodes.Clear();
        DatabaseFileNodes.Clear();
        SearchResults.Clear();
    }

    /// <summary>
    /// Builds a flat list with one leaf per version; Size shows TotalCompressedSize, and VersionId
    /// links each row back for download and delete.
    /// </summary>
    private void LoadDatabaseTree(List<BackupVersion> sessionVersions)
    {
        DatabaseFileNodes.Clear();

        foreach (var v in sessionVersions)
        {
            DatabaseFileNodes.Add(new StorageNode
            {
                Name = v.OriginalFileName, 
                IsFolder = false, 
                Size = v.TotalCompressedSize,
                FullPath = v.OriginalFileName,
                VersionId = v.Id,
                IsSelected = false
            });
        }
    }

    /// <summary>
    /// Builds a folder tree from flat entries by walking each path one segment at a time and
    /// reusing nodes whose Name already exists at that level.
    /// </summary>
    private void LoadFileTree(List<FileEntry> files)
    {
        FileNodes.Clear();
        if (files == null || !files.Any()) return;

        var rootNodes = new List<StorageNode>();

        foreach (var file in files)
        {
            // Splits on both separator characters and drops empty parts, so "/docs//a.txt" gives
            // "docs" and "a.txt".
            var parts = file.RelativePath.Split(new[] {Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar},
                StringSplitOptions.RemoveEmptyEntries);
            StorageNode? currentNode = null;

            for (int i = 0; i < parts.Length; i++)
            {
                var partName = parts[i];
                bool isLast = i == parts.Length - 1;

                // At depth 0 the lookup searches rootNodes, and deeper it searches the current
                // node's Children; names must match exactly, case included.
                var existing =
                    (currentNode == null ? rootNodes.FirstOrDefault(n => n.Name == partName) : null) ??
                    currentNode?.Children.FirstOrDefault(n => n.Name == partName);

                // An existing node is reused, a folder adding the file's size to its own. When two
                // entries share a path, the first entry keeps its File.
                if (existing == null)
                {
                    // Example: "docs/a.txt" (10) then "docs/b.txt" (20): the first creates folder
                    // docs at 10 and leaf a.txt; the second reuses docs, raising it to 30, and
                    // adds b.txt at 20.
                    var newNode = new StorageNode
                    {
                        Name = partName,
                        IsFolder = !isLast,
                        FullPath = string.Join(Path.DirectorySeparatorChar, parts.Take(i + 1)),
                        Size = file.Size,
                        IsSelected = false
                    };

                    if (isLast)
                    {
                        newNode.File = file;
                    }

                    if (currentNode == null) rootNodes.Add(newNode);
                    else currentNode.Children.Add(newNode);
                    existing = newNode;
                }
                else if (!isLast)
                    existing.Size += file.Size;

                currentNode = existing;
            }
        }

        // Roots are published only after the whole tree is built, so the bound collection receives
        // each root once.
        foreach (var node in rootNodes)
            FileNodes.Add(node);
    }

    /// <summary>
    /// Compares the typed password with the stored setting, using a new AppSettings when none is
    /// returned. On a match, the unlock and reload are posted to the UI thread and run after this
    /// method returns. In both cases the input box is emptied.
    /// </summary>
    private void ExecuteUnlock()
    {
        var settings = _configService.GetSettings() ?? new AppSettings();

        // Şifreleri karşılaştır
        if (InputPassword == settings.ExplorerAccessPassword)
        {
            // Şifre Doğru: işlemi UI Thread'e gönder
            Dispatcher.UIThread.Post(() =>
            {
                IsExplorerAccessLocked = false; // Kilit ekranını kaldırır, click olaylarını tamamen serbest bırakır!
                ErrorMessage = string.Empty;
                InputPassword = string.Empty;

                // Ekran açılır, ardından veriler listelenir
                ResetAndLoadInitialData();
            });
        }
        else
        {
            // Şifre Yanlış
            ErrorMessage = "Hatalı parola!";
            InputPassword = string.Empty;
        }
    }

    private void CheckSelectionStatus()
    {
        this.RaisePropertyChanged(nameof(IsAnyNodeSelected));
        this.RaisePropertyChanged(nameof(IsVersionSelected));
    }

    /// <summary>
    /// Clears the selection and detail views, then reloads headers for the active tab's job; with
    /// no job selected on that tab, the lists stay empty.
    /// </summary>
    private void RefreshAndCleanupAfterDelete()
    {
        SelectedNodes.Clear();
        ActiveDetailNode = null;
        FileNodes.Clear();
        DatabaseFileNodes.Clear();

        BackupVersions.Clear();
        TimelineItems.Clear();

        if (ActiveTab == 0 && SelectedDocumentJob != null)
        {
            LoadVersionsForJob(SelectedDocumentJob.Id);
        }
        else if (ActiveTab == 1 && SelectedDatabaseJob != null)
        {
            LoadVersionsForJob(SelectedDatabaseJob.Id);
        }

        this.RaisePropertyChanged(nameof(IsAnyNodeSelected));
        this.RaisePropertyChanged(nameof(IsVersionSelected));
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not shift indexes still to be visited; a removed node takes
    /// its children with it, and unselected nodes are searched recursively.
    /// </summary>
    private void RemoveSelectedNodes(ObservableCollection<StorageNode> nodes)
    {
        for (int i = nodes.Count - 1; i >= 0; i--)
        {
            var node = nodes[i];
            if (node.IsSelected)
            {
                nodes.RemoveAt(i);
            }
            else if (node.Children.Any())
            {
                RemoveSelectedNodes(node.Children);
            }
        }
    }
    
    /// <summary>
    /// Normalises both paths, ".." included, and requires the result to start with the base plus a
    /// separator. Example: base ".../FileSet_7" with "../x" resolves to ".../x" and throws. An
    /// absolute relativePath makes Path.Combine return it unchanged and fails too. An empty one
    /// resolves to the base itself and fails because of the trailing separator.
    /// </summary>
    private static string ResolvePathWithinFolder(string baseFolder, string relativePath)
    {
        var basePath = Path.GetFullPath(baseFolder);
        var fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
        var prefix = basePath.EndsWith(Path.DirectorySeparatorChar)
            ? basePath
            : basePath + Path.DirectorySeparatorChar;
        // Case is ignored on Windows only; elsewhere the prefix must match exactly.
        var comparison = OperatingSystem.IsWindows()
            ? StringComparison.OrdinalIgnoreCase
            : StringComparison.Ordinal;

        if (!fullPath.StartsWith(prefix, comparison))
            throw new InvalidOperationException($"Path '{relativePath}' resolves outside '{basePath}'.");

        return fullPath;
    }

    /// <summary>
    /// Cores minus one, at least 1 and at most 6: 4 cores give 3, and 16 cores give 6.
    /// </summary>
    private int GetParallelism()
    {
        return Math.Min(
            Math.Max(Environment.ProcessorCount - 1, 1),
            6
        );
    }
    
    /// <summary>
    /// Runs action for every item, with at most GetParallelism calls at once. A cancelled wait
    /// throws, and WhenAll raises any failure after all items have finished.
    /// </summary>
    private async Task RunParallelAsync<T>(
        IEnumerable<T> items,
        Func<T, Task> action,
        CancellationToken ct)
    {
        var semaphore = new SemaphoreSlim(GetParallelism());

        await Task.WhenAll(items.Select(async item =>
        {
            await semaphore.WaitAsync(ct);
            try
            {
                await action(item);
            }
            finally
            {
                semaphore.Release();
            }
        }));
    }

}
