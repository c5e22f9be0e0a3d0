/*
 * Backs the screen that lists document backup sets stored in the local database and edits the one
 * selected. Selecting a set clones it into a snapshot, and later changes to that set turn on edit
 * mode. Saving writes the set and refreshes the snapshot; cancelling puts the snapshot back, or
 * returns to the earlier selection for an unsaved set. Command availability is derived from
 * SelectedJob, IsEditMode and the set's id. IsBusy is raised while a save, delete or run is in
 * progress, and change tracking checks it so those steps do not count as user edits. Run-now hands
 * the saved set's id to the backup manager, streams its progress into the bound text and bar, then
 * reloads the list and shows a result dialog.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;
using EvvaTix.SaaS.Backup.Agent.Core.Security;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Agent.UI.Services;
using EvvaTix.SaaS.Backup.Agent.UI.Views;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;
using EvvaTix.SaaS.Notification.Engine.Abstractions;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvvaTix.SaaS.Backup.Agent.UI.ViewModels;

public class DocumentSetsViewModel : ViewModelBase
{
    private readonly IDialogService _dialogService;
    private readonly IBackupFileManager _fileBackupManager;
    private readonly DatabaseService _databaseService;
    private readonly IPdfService _pdfService;
    private readonly INotificationPublisher _notificationPublisher;

    /// <summary>
    /// LoadJobsFromDb clears and refills this same instance instead of assigning a new one, so
    /// views bound to it keep their binding.
    /// </summary>
    private ObservableCollection<DocumentJobViewModel> _documentJobs = [];
    public ObservableCollection<DocumentJobViewModel> DocumentJobs { get => _documentJobs; set => this.RaiseAndSetIfChanged(ref _documentJobs, value); }

    /// <summary>
    /// Filled once with every ScheduleType value, in declaration order, for the schedule picker.
    /// </summary>
    public ObservableCollection<ScheduleType> ScheduleTypes { get; } = new(Enum.GetValues<ScheduleType>());
    /// <summary>
    /// Holds the subscription to the currently selected set's Changed stream; the SelectedJob
    /// setter disposes it before subscribing to the next set.
    /// </summary>
    private IDisposable? _jobChangedSubscription;
    public DocumentJobViewModel? SelectedJob
    {
        get => _selectedJob;
        set
        {
            // The derived properties raised below all read SelectedJob, so they must be
            // re-announced on every selection; nothing else refreshes them.
            this.RaiseAndSetIfChanged(ref _selectedJob, value);

            this.RaisePropertyChanged(nameof(IsDetailVisible));
            this.RaisePropertyChanged(nameof(FormattedLastRun));
            this.RaisePropertyChanged(nameof(FormattedDuration));
            this.RaisePropertyChanged(nameof(LastStatusColor));
            // A null selection only raises the notifications; there is no set to tick days on,
            // track or snapshot.
            if (value != null)
            {
                if (value.SelectedDaysOfWeek != null && value.DaysOfWeek != null)
                {
                    foreach (var day in value.DaysOfWeek)
                    {
                        // Ticks each day whose DayName appears in the stored list, and gives each
                        // day a callback that marks the screen edited unless a busy operation is
                        // in progress.
                        day.IsSelected = value.SelectedDaysOfWeek.Contains(day.DayName);
                        day.OnChanged = () => { if (!IsBusy) IsEditMode = true; };
                    }
                }

                // The previous job's subscription ends, so only the selected job marks the screen edited.
                _jobChangedSubscription?.Dispose();
                _jobChangedSubscription = value.Changed.Subscribe(x =>
                {
                    // Changes are ignored while no snapshot exists, which is the case for a set
                    // just created by ExecuteAddNewJob; that set is already in edit mode.
                    if (x.PropertyName != nameof(IsEditMode) && x.PropertyName != nameof(IsBusy) && _originalValues != null)
                    {
                        IsEditMode = true;
                    }
                });

                // Selecting a set always starts outside edit mode, even if the set was changed
                // while hooking it up above.
                IsEditMode = false;

                // This clone is what CancelEdit restores, so it must be taken after the days are
                // ticked.
                this._originalValues = value.Clone();
            }
        }
    }

    public bool IsDetailVisible => SelectedJob != null;

    private bool _isEditMode;
    public bool IsEditMode
    {
        get => _isEditMode;
        set => this.RaiseAndSetIfChanged(ref _isEditMode, value);
    }

    private bool _isBusy;
    public bool IsBusy
    {
        get => _isBusy;
        set => this.RaiseAndSetIfChanged(ref _isBusy, value);
    }

    private string _statusMessage = string.Empty;

    /// <summary>
    /// Command availability is wired in the constructor: Save and Cancel need edit mode, Delete and
    /// RunNow need a selection outside edit mode, and the path commands need a selection.
    /// </summary>
    public ReactiveCommand<Unit, Unit> AddNewJobCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveJobCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteJobCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelEditCommand { get; }
    public ReactiveCommand<Unit, Unit> AddFileCommand { get; }
    public ReactiveCommand<Unit, Unit> AddFolderCommand { get; }
    public ReactiveCommand<string, Unit> RemovePathCommand { get; }
    public ReactiveCommand<Unit, Unit> BrowseDestinationCommand { get; }

    public ReactiveCommand<Unit, Unit> RunNowCommand { get; }

    /// <summary>
    /// Percent from 0 to 100, set from each progress report, forced to 100 on success and reset to
    /// 0 on any failure.
    /// </summary>
    private double _backupProgress;

    public double BackupProgress
    {
        get => _backupProgress;
        set => this.RaiseAndSetIfChanged(ref _backupProgress, value);
    }

    /// <summary>
    /// Starts out null, like _progressText, and is first set by ExecuteRunNow.
    /// </summary>
    private string _stage;

    public string Stage
    {
        get => _stage;
        set => this.RaiseAndSetIfChanged(ref _stage, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => this.RaiseAndSetIfChanged(ref _statusMessage, value);
    }

    private string _progressText;

    public string ProgressText
    {
        get => _progressText;
        set => this.RaiseAndSetIfChanged(ref _progressText, value);
    }

    /// <summary>
    /// Clone of the selected set taken on selection, on the first change outside edit mode and
    /// after each save. It is null for a set created by ExecuteAddNewJob.
    /// </summary>
    private DocumentJobViewModel? _originalValues;

    /// <summary>
    /// Selection that was active when a new set was started; CancelEdit goes back to it if the new
    /// set is abandoned, and save or cancel clears it.
    /// </summary>
    private DocumentJobViewModel? _previousSelectedJob;
    private DocumentJobViewModel? _selectedJob;
    private readonly INotificationService _notificationService;

    public DocumentSetsViewModel(IDialogService dialogService, IBackupFileManager backupFileManager, DatabaseService databaseService, IPdfService pdfService
                                 , INotificationPublisher notificationPublisher, INotificationService notificationService)
    {
        _dialogService = dialogService;
        _fileBackupManager = backupFileManager;
        _databaseService = databaseService;
        _pdfService = pdfService;
        _notificationPublisher = notificationPublisher;

        // Jobs are loaded before the commands exist, so the list is filled when the view first
        // binds.
        LoadJobsFromDb();

        var isEditModeObservable = this.WhenAnyValue(x => x.IsEditMode);

        // Deleting is blocked while editing, and a new unsaved set is always in edit mode, so
        // Delete never runs on an empty id.
        var canDeleteObservable = this.WhenAnyValue(
            x => x.SelectedJob,
            x => x.IsEditMode,
            (job, editMode) => job != null && !editMode);

        var isJobNotNullObservable = this.WhenAnyValue(x => x.SelectedJob).Select(job => job != null);

        // An empty id marks a set that has never been saved; the backup manager is keyed by id, so
        // such a set cannot run.
        var canRunNowObservable = this.WhenAnyValue(
            x => x.SelectedJob,
            x => x.IsEditMode,
            (job, editMode) => job != null && !editMode && job.Id != Guid.Empty);

        AddNewJobCommand = ReactiveCommand.Create(ExecuteAddNewJob);

        CancelEditCommand = ReactiveCommand.Create(CancelEdit, isEditModeObservable);
        SaveJobCommand = ReactiveCommand.CreateFromTask(SaveJob, isEditModeObservable);
        DeleteJobCommand = ReactiveCommand.CreateFromTask(DeleteJob, canDeleteObservable);

        AddFileCommand = ReactiveCommand.CreateFromTask(AddFileAction, isJobNotNullObservable);
        AddFolderCommand = ReactiveCommand.CreateFromTask(AddFolderAction, isJobNotNullObservable);
        // No availability condition; ExecuteRemovePath itself ignores a call with no selection or
        // an unknown path.
        RemovePathCommand = ReactiveCommand.Create<string>(ExecuteRemovePath);
        BrowseDestinationCommand = ReactiveCommand.CreateFromTask(BrowseDestinationAction);

        RunNowCommand = ReactiveCommand.CreateFromTask(ExecuteRunNow, canRunNowObservable);

        // WhenAnyValue emits the current value and every later selection. Each selected set gets a
        // handler that turns on edit mode for any property except one named IsEditMode, whether or
        // not the screen is busy.
        this.WhenAnyValue(x => x.SelectedJob)
        .Where(job => job != null)
        .Subscribe(job =>
        {
            job.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(IsEditMode))
                    IsEditMode = true;
            };
        });

        // SelectMany keeps listening to each set that has been selected. The first change outside
        // edit mode and outside a busy operation re-clones the current SelectedJob as the snapshot
        // before edit mode turns on.
        this.WhenAnyValue(x => x.SelectedJob)
        .Where(x => x != null)
        .SelectMany(x => x!.Changed)
        .Subscribe(_ =>
        {
            if (!IsEditMode && !IsBusy)
            {
                _originalValues = SelectedJob?.Clone();
                IsEditMode = true;
            }
        });
        // Assigned last; the readonly field only needs to be set before the constructor returns,
        // and only ExecuteRunNow reads it.
        _notificationService = notificationService;
    }

    private async Task ExecuteRunNow(CancellationToken ct)
    {
        // The IsBusy check stops a second run from starting while one is still in progress.
        if (SelectedJob is null || IsBusy) return;

        try
        {
            IsBusy = true;
            BackupProgress = 0;
            ProgressText = $"🔍 Klasör taranıyor: {SelectedJob.JobName}...";

            // Progress<T> posts each report to the synchronization context captured here on the UI
            // thread, so the bound properties are updated there. Stage follows the percent: 29
            // gives the first label, 30 to 89 the second, 90 and above the third.
            Progress<BackupProgressReport> progress = new(report =>
            {
                BackupProgress = report.Percent;
                StatusMessage = report.Message;
                ProgressText = report.Message;

                Stage = report.Percent switch
                {
                    < 30 => "🔍 Tarama",
                    < 90 => "🚀 Yükleme",
                    _ => "✅ Tamamlama"
                };
            });

            // The token is the one ReactiveCommand supplies; cancelling it ends up in the
            // OperationCanceledException branch below.
            var resultDto = await _fileBackupManager.ExecuteAsync(SelectedJob.Id, progress, ct);

            // A non-zero FailedCount turns the message into a warning, as on the database screen.
            StatusMessage = resultDto.FailedCount > 0 ? "⚠\uFE0F Dosya yedekleme hatalarla tamamlandı." : "✅ Dosya yedekleme başarıyla tamamlandı.";
            ProgressText = StatusMessage;
            BackupProgress = 100;

            // The manager stored the run's status on the set; the list is reloaded so the screen
            // shows the stored last run and status.
            var ranId = SelectedJob.Id;
            // The reload builds new view model objects, so the set is found again by its saved id.
            // Assigning it through the setter refreshes the derived last-run properties and takes
            // a fresh snapshot, or leaves nothing selected if the id is gone.
            LoadJobsFromDb();
            SelectedJob = DocumentJobs.FirstOrDefault(x => x.Id == ranId);

            // The dialog is built on the UI thread. It is modal over the main window when that
            // window is visible and a plain window otherwise, and the run does not wait for it to
            // close.
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                var backupResultVM = new BackupResultViewModel
                    (resultDto, _pdfService, _notificationPublisher, _databaseService, _notificationService);
                var dialog = new BackupResultDialog { DataContext = backupResultVM };

                var mainWindow = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                if (mainWindow != null && mainWindow.IsVisible)
                    dialog.ShowDialog(mainWindow);
                else
                    dialog.Show();
            });
        }
        catch (SecurityException ex)
        {
            // These specific catches must stay above the general Exception catch, which would
            // otherwise take them. This branch shows a dialog only under a desktop lifetime with a
            // main window.
            BackupProgress = 0;
            StatusMessage = "🚨 Güvenlik uyarısı";

            ProgressText = ex.Message;
            if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                var mainWindow = desktop.MainWindow;
                if (mainWindow != null)
                {
                    await _dialogService.ShowErrorAsync("Güvenlik Uyarısı", ex.Message, 450, 150);
                }
            }
        }
        catch (OperationCanceledException)
        {
            // A cancelled run shows a stopped message without any dialog.
            StatusMessage = "🛑 İşlem durduruldu.";
            ProgressText = StatusMessage;
            BackupProgress = 0;
        }
        catch (Exception ex)
        {
            StatusMessage = $"❌ Kritik Hata: {ex.Message}";
            ProgressText = StatusMessage;
            BackupProgress = 0;

            await _dialogService.ShowErrorAsync("Dosya Yedekleme Hatası", ex.Message, 450, 150);
        }
        finally
        {
            // Always cleared, so RunNow is usable again and change tracking resumes even after a
            // failure.
            IsBusy = false;
        }
    }

    private void ExecuteAddNewJob()
    {
        // Settings are read only for the retention default. If settings are null or the stored
        // default is 0 or less, the comparison fails and 60 is used; a stored 30 gives 30.
        var settings = _databaseService.GetSettings();
        // Kept so that cancelling the unsaved set can return to what was selected before.
        _previousSelectedJob = SelectedJob;
        var newJob = new DocumentJobViewModel
        {
            Id = Guid.Empty,
            JobName = "Yeni Doküman Seti",
            IsEnabled = true,
            ScheduleType = ScheduleType.Daily,
            IncludeSubdirectories = true,
            UseCompression = false,
            UseEncrypt = false,
            IsChunkingEnabled = false,
            KeepVersions = true,
            FileRetentionDays = settings?.DefaultFileRetentionDays > 0 ? settings.DefaultFileRetentionDays : 60,
            EncryptionKey = ""
        };

        // The setter takes a snapshot and turns edit mode off, so edit mode is turned back on and
        // the snapshot dropped right after. Without a snapshot, CancelEdit follows its empty-id
        // branch.
        SelectedJob = newJob;
        IsEditMode = true;

        _originalValues = null;

        this.RaisePropertyChanged(nameof(IsDetailVisible));
    }

    /// <summary>
    /// Each call opens and disposes its own context, and every call produces new view model
    /// objects, so any set held elsewhere is no longer an item of the list.
    /// </summary>
    private void LoadJobsFromDb()
    {
        using var dbContext = new LocalDbContext();

        var jobs = dbContext.DocumentJobs.FindAll();

        DocumentJobs.Clear();

        foreach (var job in jobs)
        {
            // Field names differ between the stored record and the view model, such as
            // BackupTargetType and TargetType or UseEncryption and UseEncrypt. SaveJob maps them
            // back, so a new field must be added to both mappings.
            var itemVM = new DocumentJobViewModel
            {
                Id = job.Id,
                JobName = job.JobName,
                IsEnabled = job.IsEnabled,
                Username = job.Username,
                Password = job.Password,
                DestinationPath = job.DestinationPath,
                TargetType = job.BackupTargetType,
                ExcludeExtensions = job.ExcludeExtensions,
                IncludeSubdirectories = job.IncludeSubdirectories,
                ScheduleType = job.ScheduleType,
                StartTime = job.StartTime,
                StartDate = job.StartDate,
                EndDate = job.EndDate,
                HasEndDate = job.HasEndDate,
                DayOfMonth = job.DayOfMonth,
                SelectedDaysOfWeek = job.SelectedDaysOfWeek ?? [],
                MaxVersionsToKeep = job.MaxVersionsToKeep,
                FileRetentionDays = job.FileRetentionDays,
                DatabaseRetentionDays = job.DatabaseRetentionDays,
                LastRun = job.LastRun,
                LastStatus = job.LastStatus,
                LastDuration = job.LastDuration,
                LastError = job.LastError,
                EncryptionKey = job.EncryptionKey,
                UseCompression = job.UseCompression,
                UseEncrypt = job.UseEncryption,
                IsChunkingEnabled = job.IsChunkingEnabled,
                ChunkThreshold = job.ChunkThreshold
            };

            // Source paths are added one by one into the collection the view model already holds.
            foreach (var path in job.SourcePaths) itemVM.SourcePaths.Add(path);
            DocumentJobs.Add(itemVM);
        }
    }

    public async Task SaveJob()
    {
        if (SelectedJob is null) return;

        try
        {
            IsBusy = true;
            // The id is assigned before mapping so the record and the view model carry the same
            // id. If the write then fails, the set keeps that id, and the next save inserts it
            // because no record with it exists.
            if (SelectedJob.Id == Guid.Empty)
            {
                SelectedJob.Id = Guid.NewGuid();
            }

            // The record is fully built here on the UI thread, so the background write below reads
            // no view model state.
            var jobToSave = new DocumentJob
            {
                Id = SelectedJob.Id,
                JobName = SelectedJob.JobName,
                IsEnabled = SelectedJob.IsEnabled,
                Username = SelectedJob.Username,
                Password = SelectedJob.Password,
                SourcePaths = SelectedJob.SourcePaths.ToList(),
                DestinationPath = SelectedJob.DestinationPath,
                BackupTargetType = SelectedJob.TargetType,
                ExcludeExtensions = SelectedJob.ExcludeExtensions,
                IncludeSubdirectories = SelectedJob.IncludeSubdirectories,

                ScheduleType = SelectedJob.ScheduleType,
                StartTime = SelectedJob.StartTime,
                StartDate = SelectedJob.StartDate.DateTime,
                EndDate = SelectedJob.HasEndDate ? SelectedJob.EndDate?.DateTime : null,
                HasEndDate = SelectedJob.HasEndDate,
                DayOfMonth = SelectedJob.DayOfMonth,
                SelectedDaysOfWeek = SelectedJob.DaysOfWeek
                                        .Where(x => x.IsSelected)
                                        .Select(x => x.DayName)
                                        .ToList(),

                MaxVersionsToKeep = SelectedJob.MaxVersionsToKeep,
                FileRetentionDays = SelectedJob.FileRetentionDays,
                DatabaseRetentionDays = SelectedJob.DatabaseRetentionDays,

                LastRun = SelectedJob.LastRun?.DateTime,
                LastStatus = SelectedJob.LastStatus,
                LastDuration = SelectedJob.LastDuration,
                LastError = SelectedJob.LastError,

                UseEncryption = SelectedJob.UseEncrypt,
                UseCompression = SelectedJob.UseCompression,
                EncryptionKey = SelectedJob.EncryptionKey,

                IsChunkingEnabled = SelectedJob.IsChunkingEnabled,
                ChunkThreshold = SelectedJob.ChunkThreshold
            };

            await Task.Run(() =>
            {
                using var dbContext = new LocalDbContext();
                var collection = dbContext.DocumentJobs;

                // Upsert: an existing id is updated and an unknown id is inserted. The write
                // opens and disposes its own context off the UI thread.
                var existing = collection.FindById(jobToSave.Id);
                if (existing != null) collection.Update(jobToSave);
                else collection.Insert(jobToSave);
            });

            // A new set joins the list on its first save; the saved days become the set's stored
            // days, which the next selection ticks.
            if (!DocumentJobs.Contains(SelectedJob)) DocumentJobs.Add(SelectedJob);
            SelectedJob.SelectedDaysOfWeek = jobToSave.SelectedDaysOfWeek;

            // Cleared after the write. The snapshot is refreshed so a later cancel returns to the
            // saved values.
            IsEditMode = false;
            _previousSelectedJob = null;
            _originalValues = SelectedJob.Clone();
        }
        catch (Exception ex)
        {
            // A refused write, such as a second set with the same name, leaves the set in edit
            // mode and tells the user why.
            await _dialogService.ShowErrorAsync("Kayıt Hatası", $"Set kaydedilemedi.\nDetay: {ex.Message}", 450, 150);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void CancelEdit()
    {
        // An unsaved set was never added to the list, so cancelling just goes back to the earlier
        // selection, which may be null.
        if (SelectedJob?.Id == Guid.Empty)
        {
            SelectedJob = _previousSelectedJob;
        }
        else if (_originalValues != null)
        {
            // The list entry is replaced by a fresh clone of the snapshot and selected again.
            // Selecting it subscribes to the new object and takes a new snapshot from it.
            var index = DocumentJobs.IndexOf(SelectedJob!);
            if (index != -1)
            {
                DocumentJobs[index] = _originalValues.Clone();
                SelectedJob = DocumentJobs[index];
            }
        }

        IsEditMode = false;
        _previousSelectedJob = null;

        // Raised explicitly because the setter raises nothing when the restored selection equals
        // the current value.
        this.RaisePropertyChanged(nameof(SelectedJob));
        this.RaisePropertyChanged(nameof(IsDetailVisible));
    }

    public async Task DeleteJob()
    {
        if (SelectedJob is null) return;

        // Confirmation comes before IsBusy is set, so declining changes nothing.
        var confirm = await _dialogService.ShowConfirmAsync("Kayıt Silme",
            $"'{SelectedJob.JobName}' isimli yedekleme setini silmek istediğinize emin misiniz?", 450, 150);

        if (!confirm) return;

        try
        {
            IsBusy = true;
            await Task.Run(() =>
            {
                using var dbContext = new LocalDbContext();
                // The record is removed before the list entry; if the delete throws, the set stays
                // both listed and selected.
                dbContext.DocumentJobs.Delete(SelectedJob.Id);
            });

            DocumentJobs.Remove(SelectedJob);

            // Clearing the selection hides the detail panel and disables Delete and RunNow through
            // their observables.
            SelectedJob = null;
            IsEditMode = false;

            this.RaisePropertyChanged(nameof(IsDetailVisible));
            this.RaisePropertyChanged(nameof(SelectedJob));
        }
        catch (Exception)
        {
            await _dialogService.ShowErrorAsync("Hata", "Kayıt silinirken bir sorun oluştu.", 450, 150);
        }
        finally
        {
            IsBusy = false;
        }
    }

    public async Task AddFileAction()
    {
        if (SelectedJob is null) return;

        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // The picker is reached only under a desktop lifetime with a main window; otherwise
            // the method quietly does nothing.
            var topLevel = TopLevel.GetTopLevel(desktop.MainWindow);
            if (topLevel == null)
                return;

            var provider = topLevel.StorageProvider;
            var options = new FilePickerOpenOptions
            {
                Title = "Yedeklenecek Dosyaları Seçin",
                AllowMultiple = true
            };

            var files = await provider.OpenFilePickerAsync(options);
            if (files != null && files.Any())
            {
                foreach (var file in files)
                {
                    // The file URI is turned into a local path, and an exact string match skips
                    // paths already listed. Edit mode turns on only when at least one new path is
                    // added.
                    var localPath = file.Path.LocalPath;
                    if (!SelectedJob.SourcePaths.Contains(localPath))
                    {
                        SelectedJob.SourcePaths.Add(localPath);
                        IsEditMode = true;
                    }
                }
            }
        }
    }

    public async Task AddFolderAction()
    {
        if (SelectedJob is null) return;

        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var topLevel = TopLevel.GetTopLevel(desktop.MainWindow);
            if (topLevel == null)
                return;

            var provider = topLevel.StorageProvider;
            var options = new FolderPickerOpenOptions
            {
                Title = "Yedeklenecek Klasörü Seçin",
                AllowMultiple = true
            };

            // Works like AddFileAction but with a folder picker, so several folders can be added
            // in one pick and duplicates are skipped the same way.
            var folders = await provider.OpenFolderPickerAsync(options);
            if (folders != null && folders.Any())
            {
                foreach (var folder in folders)
                {
                    var localPath = folder.Path.LocalPath;
                    if (!SelectedJob.SourcePaths.Contains(localPath))
                    {
                        SelectedJob.SourcePaths.Add(localPath);
                        IsEditMode = true;
                    }
                }
            }
        }
    }

    public async Task BrowseDestinationAction()
    {
        if (SelectedJob is null) return;

        // A network target has no picker. The typed path is checked by writing and deleting a
        // uniquely named temp file, so success shows that the path can be reached and written to.
        if (SelectedJob.TargetType == BackupTargetType.Network)
        {
            if (string.IsNullOrWhiteSpace(SelectedJob.DestinationPath))
            {
                await _dialogService.ShowErrorAsync("Hata", "Lütfen önce bir ağ yolu giriniz.", 450, 150);
                return;
            }

            try
            {
                var testFile = Path.Combine(SelectedJob.DestinationPath, $"test_{Guid.NewGuid()}.tmp");
                await File.WriteAllTextAsync(testFile, "access_test");
                File.Delete(testFile);
                await _dialogService.ShowInfoAsync("Başarılı", "Ağ yoluna erişim ve yazma yetkisi doğrulandı.", 450, 150);
            }
            catch (Exception ex)
            {
                await _dialogService.ShowErrorAsync("Erişim Hatası", $"Yola ulaşılamadı veya yazma yetkiniz yok.\nDetay: {ex.Message}", 450, 150);
            }
        }
        else
        {
            if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                var topLevel = TopLevel.GetTopLevel(desktop.MainWindow);
                if (topLevel == null) return;

                var provider = topLevel.StorageProvider;
                var options = new FolderPickerOpenOptions
                {
                    Title = "Yedekleme Hedef Klasörünü Seçin",
                    AllowMultiple = false
                };

                var folders = await provider.OpenFolderPickerAsync(options);
                // The property pattern also covers a null result. Only the first folder is used,
                // since multiple selection is off.
                if (folders is { Count: > 0 })
                {
                    SelectedJob.DestinationPath = folders[0].Path.LocalPath;
                    IsEditMode = true;
                }
            }
        }
    }

    private void ExecuteRemovePath(string path)
    {
        // Edit mode turns on only when a path was actually removed; empty, null or unknown paths
        // are ignored.
        if (SelectedJob != null && !string.IsNullOrEmpty(path) && SelectedJob.SourcePaths.Contains(path))
        {
            SelectedJob.SourcePaths.Remove(path);
            IsEditMode = true;
        }
    }

    /// <summary>
    /// Enumerates every BackupTargetType value on each read, for the target picker.
    /// </summary>
    public IEnumerable<BackupTargetType> AllTargetTypes => Enum.GetValues<BackupTargetType>();
    private bool _isWeeklySelected;
    public bool IsWeeklySelected { get => _isWeeklySelected; set => this.RaiseAndSetIfChanged(ref _isWeeklySelected, value); }

    private bool _isMonthlySelected;
    public bool IsMonthlySelected { get => _isMonthlySelected; set => this.RaiseAndSetIfChanged(ref _isMonthlySelected, value); }

    public string FormattedDuration
    {
        get
        {
            // These derived properties change only when SelectedJob is reassigned, because only
            // the setter raises them.
            if (SelectedJob == null || SelectedJob.LastDuration == null)
                return "0 sn";

            var duration = SelectedJob.LastDuration.Value;

            // Under a minute, whole seconds are shown truncated, so 45.7 seconds shows 45.
            // Otherwise whole minutes plus the seconds part are shown, so 125 seconds shows 2
            // minutes and 5 seconds.
            if (duration.TotalMinutes < 1)
                return $"{(int)duration.TotalSeconds} saniye";

            return $"{(int)duration.TotalMinutes} dk {duration.Seconds} sn";
        }
    }

    public IImmutableSolidColorBrush LastStatusColor
    {
        get
        {
            if (SelectedJob == null) return Brushes.Transparent;

            // Completed maps to green and Failed to red; any other status is gray, and no
            // selection is transparent.
            return SelectedJob.LastStatus switch
            {
                BackupJobStatus.Completed => Brushes.Green,
                BackupJobStatus.Failed => Brushes.Red,
                _ => Brushes.Gray
            };
        }
    }

    /// <summary>
    /// Day, full month name, year and 24-hour time in the current culture, or a dash when nothing
    /// is selected or the set has never run.
    /// </summary>
    public string FormattedLastRun => SelectedJob?.LastRun?.ToString("dd MMMM yyyy HH:mm") ?? "-";
}
