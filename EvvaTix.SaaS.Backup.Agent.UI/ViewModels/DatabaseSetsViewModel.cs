/*
 * Backs the screen for database backup sets. It keeps the list of sets read from the local LiteDB
 * store and the set being edited, and its commands add, save, delete, cancel, test a connection,
 * choose a destination and run a backup at once. Selecting a set stores a clone as a baseline and
 * watches the set, so later changes turn on IsEditMode. Edit mode enables Save and Cancel and
 * disables Delete and Run Now. Save and delete copy the view model into a DatabaseJob and write it
 * through a short-lived LocalDbContext on a worker thread. Run Now passes the set id to the backup
 * manager, shows progress, reloads the list and opens a result dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using ReactiveUI;
using LiteDB;
using Avalonia.Threading;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Shared.Dtos;
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;
using EvvaTix.SaaS.Backup.Agent.UI.Views;
using EvvaTix.SaaS.Backup.Agent.UI.Services;
namespace EvvaTix.SaaS.Backup.Agent.UI.ViewModels
{
    /// <summary>
    /// Each DatabaseJobViewModel in DatabaseJobs is an editable UI copy of a stored set. Nothing
    /// here writes to the store until SaveJob or DeleteJob runs.
    /// </summary>
    public class DatabaseSetsViewModel : ViewModelBase
    {
        private readonly IDialogService _dialogService;
        private readonly IDatabaseDiscoveryFactory _discoveryFactory;
        private readonly DatabaseService _databaseService;
        private readonly IPdfService _pdfService;
        private readonly INotificationPublisher _notificationPublisher;
        private readonly Notification.Engine.Abstractions.INotificationService _notificationService;
        private readonly IBackupSourceFactory _backupSourceFactory;
        private readonly IBackupDatabaseManager _backupDatabaseManager;
        private readonly ITransferEngine _transferEngine;
        private readonly LocalDbContext _localDb;
        private DatabaseType _databaseType;

        /// <summary>
        /// False only for a SQL Server set that uses Windows auth. For example, a PostgreSQL set
        /// with UseWindowsAuth true still shows the credential fields, because this check counts
        /// the flag only for SqlServer.
        /// </summary>
        public bool IsCredentialsVisible => SelectedJob != null && 
            (SelectedJob.DatabaseType != DatabaseType.SqlServer || !SelectedJob.UseWindowsAuth);

        /// <summary>
        /// Controls the Windows-auth option. It stays false while no set is selected.
        /// </summary>
        public bool IsWindowsAuthSupported => SelectedJob != null && SelectedJob.DatabaseType == DatabaseType.SqlServer;
        public DatabaseType DatabaseType
        {
            get => _databaseType;
            // With no selected set, only the field changes. Otherwise the setter overwrites the
            // set's engine, auth flags, port, default account and some engine-specific fields, so
            // values the user typed for these are replaced each time an engine is picked.
            set
            {
                this.RaiseAndSetIfChanged(ref _databaseType, value);
                if (SelectedJob != null)
                {
                    // Reset Flags and Match Port ONLY on user action
                    SelectedJob.UseWindowsAuth = false;
                    SelectedJob.IsSidSelected = true;
                    SelectedJob.DatabaseType = value;

                    // Match Port
                    SelectedJob.Port = value switch
                    {
                        DatabaseType.SqlServer => 1433,
                        DatabaseType.PostgreSql => 5432,
                        DatabaseType.MySql => 3306,
                        DatabaseType.Oracle => 1521,
                        DatabaseType.Firebird => 3050,
                        DatabaseType.Db2 => 50000,
                        _ => SelectedJob.Port
                    };

                    // Apply Default Username
                    switch (value)
                    {
                        // Each engine gets a default account name plus its own extra fields.
                        // PostgreSQL also gets a maintenance database, MySQL turns SSL off, Oracle
                        // switches to SID mode with an empty service name, Firebird gets a default
                        // password and DB2 an instance name. An engine not listed here keeps its
                        // current credentials.
                        case DatabaseType.SqlServer: SelectedJob.Username = "sa"; break;
                        case DatabaseType.PostgreSql: 
                            SelectedJob.Username = "postgres"; 
                            SelectedJob.MaintenanceDb = "postgres"; 
                            break;
                        case DatabaseType.MySql: 
                            SelectedJob.Username = "root"; 
                            SelectedJob.UseSsl = false; 
                            break;
                        case DatabaseType.Oracle: 
                            SelectedJob.Username = "SYS"; 
                            SelectedJob.IsSidSelected = true;
                            SelectedJob.Sid = "xe";
                            SelectedJob.ServiceName = "";
                            break;
                        case DatabaseType.Firebird: 
                            SelectedJob.Username = "SYSDBA"; 
                            SelectedJob.Password = "masterkey";
                            break;
                        case DatabaseType.Db2: 
                            SelectedJob.Username = "db2admin"; 
                            SelectedJob.Db2Instance = "SAMPLE"; 
                            break;
                    }

                    // Notify Selected Job properties to ensure UI refresh
                    this.RaisePropertyChanged(nameof(IsCredentialsVisible));
                    this.RaisePropertyChanged(nameof(IsWindowsAuthSupported));
                    // Runs after the set's engine has been written, so the strategy list matches
                    // the new engine. It may also replace SelectedJob.Strategy when the current
                    // strategy is not offered for that engine.
                    UpdateAvailableStrategies(value);
                    NotifyJobPropertiesChanged();
                }
            }
        }

        /// <summary>
        /// Raises a change notice for each connection field the DatabaseType setter may have
        /// written, then for SelectedJob itself, so bound editors show the new defaults. It does
        /// nothing when no set is selected.
        /// </summary>
        private void NotifyJobPropertiesChanged()
        {
            if (SelectedJob == null) return;
            SelectedJob.RaisePropertyChanged(nameof(DatabaseJobViewModel.Port));
            SelectedJob.RaisePropertyChanged(nameof(DatabaseJobViewModel.Username));
            SelectedJob.RaisePropertyChanged(nameof(DatabaseJobViewModel.Password));
            SelectedJob.RaisePropertyChanged(nameof(DatabaseJobViewModel.NetworkUsername));
            SelectedJob.RaisePropertyChanged(nameof(DatabaseJobViewModel.NetworkPassword));
            SelectedJob.RaisePropertyChanged(nameof(DatabaseJobViewModel.DatabaseType));
            SelectedJob.RaisePropertyChanged(nameof(DatabaseJobViewModel.MaintenanceDb));
            SelectedJob.RaisePropertyChanged(nameof(DatabaseJobViewModel.Sid));
            SelectedJob.RaisePropertyChanged(nameof(DatabaseJobViewModel.ServiceName));
            SelectedJob.RaisePropertyChanged(nameof(DatabaseJobViewModel.IsSidSelected));
            SelectedJob.RaisePropertyChanged(nameof(DatabaseJobViewModel.Db2Instance));
            SelectedJob.RaisePropertyChanged(nameof(DatabaseJobViewModel.UseWindowsAuth));
            this.RaisePropertyChanged(nameof(SelectedJob));
        }
        /// <summary>
        /// LoadJobsFromDb clears and refills this same instance instead of assigning a new one, so
        /// bindings to the collection stay attached across reloads.
        /// </summary>
        private ObservableCollection<DatabaseJobViewModel> _databaseJobs = new();
        public ObservableCollection<DatabaseJobViewModel> DatabaseJobs
        {
            get => _databaseJobs;
            set => this.RaiseAndSetIfChanged(ref _databaseJobs, value);
        }

        public bool IsDetailVisible => SelectedJob != null;

        private DatabaseJobViewModel _selectedJob;

        /// <summary>
        /// The selection in place before ExecuteAddNewJob created a draft. CancelEdit returns to it
        /// when the draft is dropped, and SaveJob and CancelEdit clear it.
        /// </summary>
        private DatabaseJobViewModel? _previousSelectedJob;

        /// <summary>
        /// Watches the currently selected set for property changes. It is disposed and replaced
        /// each time a non-null set is selected.
        /// </summary>
        private IDisposable? _jobChangedSubscription;

        public DatabaseJobViewModel SelectedJob
        {
            get => _selectedJob;
            set
            {
                // The derived display properties are raised on every assignment, including an
                // assignment of null, so the detail panel and last-run fields follow the
                // selection.
                this.RaiseAndSetIfChanged(ref _selectedJob, value);
                this.RaisePropertyChanged(nameof(FormattedLastRun));
                this.RaisePropertyChanged(nameof(FormattedDuration));
                this.RaisePropertyChanged(nameof(LastStatusColor));
                this.RaisePropertyChanged(nameof(IsDetailVisible));
                
                // A null selection skips everything below, so the previous change subscription and
                // baseline stay as they were.
                if (value != null)
                {
                    // Set selection states for DaysOfWeek based on SelectedDaysOfWeek list
                    if (value.SelectedDaysOfWeek != null && value.DaysOfWeek != null)
                    {
                        // Each day is ticked when its name appears in the set's stored
                        // SelectedDaysOfWeek list. Its OnChanged callback is rewired to this view
                        // model and does nothing while IsBusy is true.
                        foreach (var day in value.DaysOfWeek)
                        {
                            day.IsSelected = value.SelectedDaysOfWeek.Contains(day.DayName);
                            day.OnChanged = () => { if (!IsBusy) IsEditMode = true; };
                        }
                    }

                    // The previous job's subscription ends, so only the selected job marks the screen edited.
                    _jobChangedSubscription?.Dispose();
                    // Any later property change on the set turns on IsEditMode, except changes
                    // named IsEditMode or IsBusy. This happens only while _originalValues is
                    // non-null, and new drafts get a null baseline in ExecuteAddNewJob.
                    _jobChangedSubscription = value.Changed.Subscribe(x => 
                    {
                        if (x.PropertyName != nameof(IsEditMode) && x.PropertyName != nameof(IsBusy))
                        {
                            if (_originalValues != null) IsEditMode = true;
                        }
                    });
                    // These run after subscribing, so a fresh selection starts out not edited. Its
                    // clone becomes the baseline that CancelEdit restores.
                    IsEditMode = false;
                    _originalValues = value.Clone();
                }
            }
        }

        public bool IsWeeklySelected => SelectedJob?.ScheduleType == ScheduleType.Weekly;
        public bool IsMonthlySelected => SelectedJob?.ScheduleType == ScheduleType.Monthly;
        public bool IsHourlySelected => SelectedJob?.ScheduleType == ScheduleType.Hourly;

        private bool _isBusy;

        /// <summary>
        /// Set during long operations. While it is true, day toggles and
        /// ItemSelectionChangedCommand do not enter edit mode, and ExecuteTestConnection returns at
        /// once.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set => this.RaiseAndSetIfChanged(ref _isBusy, value);
        }

        private bool _isEditMode;
        /// <summary>
        /// Drives the command guards built in the constructor. True enables Save and Cancel and
        /// disables Delete and Run Now.
        /// </summary>
        public bool IsEditMode
        {
            get => _isEditMode;
            set => this.RaiseAndSetIfChanged(ref _isEditMode, value);
        }

        private double _backupProgress;

        /// <summary>
        /// Percent complete of the current Run Now. It is reset to 0 at the start and after any
        /// failure, and set to 100 on success.
        /// </summary>
        public double BackupProgress
        {
            get => _backupProgress;
            set => this.RaiseAndSetIfChanged(ref _backupProgress, value);
        }

        private string _stage;

        /// <summary>
        /// Phase label derived from the reported percent inside ExecuteRunNow.
        /// </summary>
        public string Stage
        {
            get => _stage;
            set => this.RaiseAndSetIfChanged(ref _stage, value);
        }

        private string _statusMessage = string.Empty;
        public string StatusMessage
        {
            get => _statusMessage;
            set => this.RaiseAndSetIfChanged(ref _statusMessage, value);
        }

        private string _progressText;
        /// <summary>
        /// Usually mirrors StatusMessage. After a security exception it holds the exception message
        /// instead.
        /// </summary>
        public string ProgressText
        {
            get => _progressText;
            set => this.RaiseAndSetIfChanged(ref _progressText, value);
        }

        public DatabaseType[] AllDatabaseTypes => Enum.GetValues<DatabaseType>();

        /// <summary>
        /// Clone of the selected set taken at selection or after a save, which CancelEdit restores.
        /// It is null for an unsaved draft, which also stops the change subscription from marking
        /// edits.
        /// </summary>
        private DatabaseJobViewModel? _originalValues;

        private ObservableCollection<BackupStrategy> _availableStrategies = new();
        /// <summary>
        /// The constructor fills this with every strategy value. It is narrowed only when the
        /// DatabaseType setter runs, that is, when an engine is picked.
        /// </summary>
        public ObservableCollection<BackupStrategy> AvailableStrategies
        {
            get => _availableStrategies;
            set => this.RaiseAndSetIfChanged(ref _availableStrategies, value);
        }

        public ObservableCollection<ScheduleType> ScheduleTypes { get; } = new(Enum.GetValues<ScheduleType>());

        public BackupTargetType[] AllBackupTargetTypes => Enum.GetValues<BackupTargetType>();

        public ReactiveCommand<Unit, Unit> AddNewJobCommand { get; }
        public ReactiveCommand<Unit, Unit> DeleteJobCommand { get; }
        public ReactiveCommand<Unit, Unit> SaveJobCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelEditCommand { get; }

        public ReactiveCommand<Unit, Unit> TestConnectionCommand { get; }
        public ReactiveCommand<Unit, Unit> BrowseDestinationCommand { get; }
        public ReactiveCommand<Unit, Unit> RunNowCommand { get; }
        public ReactiveCommand<Unit, Unit> ItemSelectionChangedCommand { get; }

        public DatabaseSetsViewModel(
            IDialogService dialogService,
            IDatabaseDiscoveryFactory discoveryFactory, 
            DatabaseService databaseService,
            IBackupSourceFactory backupSourceFactory,
            ITransferEngine transferEngine,
            LocalDbContext localDb,
            IBackupDatabaseManager backupDatabaseManager,
            IPdfService pdfService,
            INotificationPublisher notificationPublisher,
            Notification.Engine.Abstractions.INotificationService notificationService)
        {
            _dialogService = dialogService;
            _discoveryFactory = discoveryFactory;
            _databaseService = databaseService;
            _backupSourceFactory = backupSourceFactory;
            _transferEngine = transferEngine;
            _localDb = localDb;
            _backupDatabaseManager = backupDatabaseManager;
            _pdfService = pdfService;
            _notificationPublisher = notificationPublisher;
            _notificationService = notificationService;
            
            // The list is filled before any command exists. No set is selected afterwards, so
            // SelectedJob starts out null.
            LoadJobsFromDb();

            var isEditModeObservable = this.WhenAnyValue(
                x => x.IsEditMode);

            // Delete needs a selected set and no pending edits.
            var canDeleteObservable = this.WhenAnyValue(
                x => x.SelectedJob, 
                x => x.IsEditMode,
                (job, editMode) => job != null && !editMode);

            var hasJobObservable = this.WhenAnyValue(x => x.SelectedJob)
                .Select(job => job != null);

            // Run Now needs a saved set that is not being edited. A draft keeps Guid.Empty until
            // SaveJob copies back the stored id.
            var canRunNowObservable = this.WhenAnyValue(
                x => x.SelectedJob, 
                x => x.IsEditMode,
                (job, editMode) => job != null && !editMode && job.Id != Guid.Empty);

            // AddNew and BrowseDestination have no guard observable. Save and Cancel follow
            // IsEditMode alone.
            AddNewJobCommand = ReactiveCommand.Create(ExecuteAddNewJob);
            CancelEditCommand = ReactiveCommand.Create(CancelEdit, isEditModeObservable);
            SaveJobCommand = ReactiveCommand.CreateFromTask(SaveJob, isEditModeObservable);
            DeleteJobCommand = ReactiveCommand.CreateFromTask(DeleteJob, canDeleteObservable);
            
            TestConnectionCommand = ReactiveCommand.CreateFromTask(ExecuteTestConnection, hasJobObservable); 
            BrowseDestinationCommand = ReactiveCommand.CreateFromTask(BrowseDestinationAction);
            RunNowCommand = ReactiveCommand.CreateFromTask(ExecuteRunNow, canRunNowObservable);
            // Marks the screen edited when an item selection changes, unless an operation is
            // running.
            ItemSelectionChangedCommand = ReactiveCommand.Create(() => { if(!IsBusy) IsEditMode = true; });

            AvailableStrategies = new ObservableCollection<BackupStrategy>(Enum.GetValues<BackupStrategy>());
            // A change to either the engine or the auth flag of the selected set refreshes both
            // visibility flags. The selector returns true only to merge the two values into one
            // stream.
            this.WhenAnyValue(x => x.SelectedJob.DatabaseType, x => x.SelectedJob.UseWindowsAuth, (type, auth) => true)
                .Subscribe(_ => 
                {
                    this.RaisePropertyChanged(nameof(IsCredentialsVisible));
                    this.RaisePropertyChanged(nameof(IsWindowsAuthSupported));
                });

            // The engine shown follows the selected job's, set on the field so the defaults of the
            // DatabaseType setter (the port among them) apply only when the user picks an engine.
            this.WhenAnyValue(x => x.SelectedJob.DatabaseType)
                .Subscribe(type =>
                {
                    if (SelectedJob == null) return;
                    _databaseType = type;
                    this.RaisePropertyChanged(nameof(DatabaseType));
                });
            _backupDatabaseManager = backupDatabaseManager;
        }

        /// <summary>
        /// Remembers the current selection so CancelEdit can return to it if the draft is dropped.
        /// </summary>
        private void ExecuteAddNewJob()
        {
            _previousSelectedJob = SelectedJob;
            var settings = _databaseService.GetSettings();
            string defaultPath = settings.GlobalDatabaseDumpPath;
            // Without a configured dump path, the draft points at an EvvaTixBackup\Dumps folder
            // under the common application data folder, which is created when missing.
            if (string.IsNullOrWhiteSpace(defaultPath))
            {
                defaultPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "EvvaTixBackup", "Dumps");
                if (!System.IO.Directory.Exists(defaultPath))
                {
                    System.IO.Directory.CreateDirectory(defaultPath);
                }
            }

            // Guid.Empty marks a draft: it is not added to DatabaseJobs and cannot be run until
            // SaveJob stores it. Retention takes the settings default only when it is above zero;
            // for example, a default of 0 gives 14 days.
            var newJob = new DatabaseJobViewModel 
            { 
                Id = Guid.Empty,
                JobName = "Yeni Veritabanı Seti",
                IsEnabled = true,
                TargetType = BackupTargetType.Local,
                ScheduleType = ScheduleType.Weekly,
                DatabaseType = DatabaseType.SqlServer,
                UseWindowsAuth = false,
                DestinationPath = defaultPath,
                UseCompression = false,
                UseEncrypt = false,
                IsChunkingEnabled = false,
                DatabaseRetentionDays = settings != null && settings.DefaultDatabaseRetentionDays > 0 ? settings.DefaultDatabaseRetentionDays : 14,
                ServerAddress = "localhost"
            };
            
            // Clearing the selection first makes bindings see a change to null before the draft is
            // assigned.
            SelectedJob = null;
            SelectedJob = newJob;
            IsEditMode = true;
            // Cleared after the setter took its clone, so the draft has no baseline. CancelEdit
            // then falls back to _previousSelectedJob because the draft's Id is Guid.Empty.
            _originalValues = null;
            this.RaisePropertyChanged(nameof(SelectedJob));
            this.RaisePropertyChanged(nameof(IsDetailVisible));
            this.RaisePropertyChanged(nameof(IsWindowsAuthSupported));
            this.RaisePropertyChanged(nameof(IsCredentialsVisible));
            // Re-raises every property of the draft so each editor bound to the set shows the new
            // defaults.
            SelectedJob.RaiseAllPropertiesChanged();
            this.RaisePropertyChanged(nameof(DatabaseJobs));
        }

        /// <summary>
        /// Lists the databases reachable with the on-screen connection settings, mapped through
        /// MapToDomainModel, so unsaved edits are what get tested.
        /// </summary>
        public async Task ExecuteTestConnection()
        {
            if (SelectedJob == null || IsBusy) return;

            try
            {
                IsBusy = true;
                // The names to keep ticked are the currently ticked found items joined with the
                // set's stored SelectedDatabases. For example, a stored "Sales" is ticked again if
                // the server still reports it.
                var currentSelections = SelectedJob.FoundDatabases.Where(x => x.IsSelected).Select(x => x.Name)
                    .Union(SelectedJob.SelectedDatabases ?? new List<string>()).ToList();
                
                SelectedJob.FoundDatabases.Clear();
                var dbInfo = MapToDomainModel(SelectedJob);
                var discovery = _discoveryFactory.Create(dbInfo.DatabaseType, dbInfo);
                var databasesResult = await discovery.GetDatabasesAsync();
                // The discovered items are used only when the result is a non-empty List of
                // DatabaseSelectionItem. Anything else is reported as a successful connection with
                // no accessible database.
                if(databasesResult is List<DatabaseSelectionItem> databases && databases.Any())
                {
                    foreach(var db in databases)
                    {
                        if (currentSelections.Contains(db.Name)) db.IsSelected = true;
                        SelectedJob.FoundDatabases.Add(db);
                    }
                    // The found list has changed, so the set counts as edited and must be saved to
                    // keep the new ticks.
                    IsEditMode = true; 
                }
                else
                {
                    await _dialogService.ShowInfoAsync("Bağlantı Başarılı", "Erişilebilir veritabanı bulunamadı.", 450, 150);
                }
            }
            catch (Exception ex)
            {
                // Any failure during mapping or discovery is shown as a connection error with the
                // exception message. IsBusy is cleared in the finally block.
                await _dialogService.ShowErrorAsync("Bağlantı Hatası", ex.Message, 450, 150);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Runs the selected set's backup immediately through IBackupDatabaseManager and reports
        /// progress on this view model.
        /// </summary>
        private async Task ExecuteRunNow(CancellationToken ct)
        {
            if (SelectedJob == null) return;
            
            try
            {
                IsBusy = true;
                BackupProgress = 0;
                StatusMessage = "⌛ İşlem hazırlanıyor...";
                ProgressText = StatusMessage;

                // The Progress instance is created on the UI thread, so its callbacks post back to
                // that thread. Percent below 30 selects the first stage label, below 90 the
                // second, and 90 or more the third; for example, 45 shows the second.
                var progress = new Progress<BackupProgressReport>(report => 
                {
                    BackupProgress = report.Percent;
                    StatusMessage = report.Message;
                    ProgressText = report.Message;
                    
                    if (report.Percent < 30) Stage = "🔍 Tarama";
                    else if (report.Percent < 90) Stage = "🚀 Yükleme";
                    else Stage = "✅ Tamamlama";
                });

                // Only the set's id is passed, so unsaved on-screen edits are not handed over.
                // canRunNowObservable keeps the command disabled while IsEditMode is true.
                var result = await _backupDatabaseManager.ExecuteAsync(SelectedJob.Id, progress, ct);

                BackupProgress = 100;
                // A result with any failed item gives the warning message instead of the success
                // message.
                StatusMessage = result.FailedCount > 0 ? "⚠\uFE0F Yedekleme hatalarla tamamlandı." : "✅ Yedekleme başarıyla tamamlandı.";
                ProgressText = StatusMessage;

                // The manager stored the run's status on the set; the list is reloaded so the
                // screen shows the stored last run and status.
                var ranId = SelectedJob.Id;
                LoadJobsFromDb();
                // Reloading builds new view models, so the set is found again by its id. The
                // setter then subscribes to it and takes a fresh baseline.
                SelectedJob = DatabaseJobs.FirstOrDefault(x => x.Id == ranId);

                // The result dialog is built on the UI thread. It is modal over the main window
                // when that window is visible, and otherwise opens as a free-standing window.
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    var resultVM = new BackupResultViewModel(result, _pdfService, _notificationPublisher, _databaseService, _notificationService);
                    var dialog = new BackupResultDialog { DataContext = resultVM };
                    var mainWindow = (Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                    if (mainWindow != null && mainWindow.IsVisible)
                    {
                        // ShowDialog's task is not awaited, so the command finishes while the
                        // dialog is still open.
                        dialog.ShowDialog(mainWindow);
                    }
                    else
                    {
                        dialog.Show();
                    }
                });
            }
            catch (Core.Security.SecurityException ex)
            {
                BackupProgress = 0;
                StatusMessage = "🚨 Güvenlik uyarısı";
                ProgressText = ex.Message;
                // The error dialog is shown only when a desktop main window exists. The status
                // properties carry the message either way.
                if ((Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow != null)
                {
                    await _dialogService.ShowErrorAsync("Güvenlik Uyarısı", ex.Message, 450, 150);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation through the command's token ends here rather than in the general
                // handler.
                StatusMessage = "🛑 İşlem kullanıcı tarafından iptal edildi.";
                ProgressText = StatusMessage;
                BackupProgress = 0;
            }
            catch (Exception ex)
            {
                StatusMessage = $"❌ Kritik Hata: {ex.Message}";
                ProgressText = StatusMessage;
                BackupProgress = 0;
            }
            finally
            {
                // Cleared on every exit path so the busy-gated actions work again.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Rebuilds DatabaseJobs from the store, replacing every view model. References held to the
        /// old items, such as SelectedJob, then point at objects no longer in the list.
        /// </summary>
        public void LoadJobsFromDb()
        {
            // A new context is opened for this read and disposed when the method returns.
            using var context = new LocalDbContext();
            var jobs = context.DatabaseJobs.FindAll();
            DatabaseJobs.Clear();
            foreach (var j in jobs)
            {
                var vm = new DatabaseJobViewModel
                {
                    Id = j.Id,
                    JobName = j.JobName,
                    IsEnabled = j.IsEnabled,
                    DatabaseType = j.DatabaseType,
                    ServerAddress = j.ServerAddress,
                    Port = j.Port,
                    Username = j.Username,
                    Password = j.Password,
                    NetworkUsername = j.NetworkUsername,
                    NetworkPassword = j.NetworkPassword,
                    InstanceName = j.InstanceName,
                    UseWindowsAuth = j.UseWindowsAuth,
                    IsSidSelected = j.IsSidSelected,
                    Sid = j.Sid,
                    ServiceName = j.ServiceName,
                    DatabasePath = j.DatabasePath,
                    MaintenanceDb = j.MaintenanceDb,
                    Db2Instance = j.Db2Instance,
                    UseSsl = j.UseSsl,
                    LastRun = j.LastRun,
                    LastStatus = j.LastStatus,
                    LastError = j.LastError,
                    LastDuration = j.LastDuration,
                    LastBackupSize = j.LastBackupSize,
                    EncryptionKey = j.EncryptionKey,
                    UseCompression = j.UseCompression,
                    UseEncrypt = j.UseEncryption,
                    IsChunkingEnabled = j.IsChunkingEnabled,
                    ChunkThreshold = j.ChunkThreshold,
                    ScheduleType = j.ScheduleType,
                    StartTime = j.StartTime,
                    StartDate = j.StartDate,
                    EndDate = j.EndDate,
                    HasEndDate = j.HasEndDate,
                    DayOfMonth = j.DayOfMonth,
                    TargetType = j.TargetType,
                    DestinationPath = j.DestinationPath,
                    Strategy = j.Strategy,
                    FileRetentionDays = j.FileRetentionDays,
                    DatabaseRetentionDays = j.DatabaseRetentionDays,
                    MaxVersionsToKeep = j.MaxVersionsToKeep,
                    SelectedDaysOfWeek = j.SelectedDaysOfWeek ?? new List<string>()
                };
                
                // Add selected databases to FoundDatabases so they are visible when editing
                foreach(var db in j.SelectedDatabases)
                {
                    // Stored selections are added as ticked found items, so a set shows its
                    // databases before any connection test. SaveJob reads the selection back from
                    // these items.
                    vm.FoundDatabases.Add(new DatabaseSelectionItem { Name = db, IsSelected = true });
                }
                // A copy of the stored list, so later edits to the view model's list do not touch
                // the loaded record.
                vm.SelectedDatabases = new List<string>(j.SelectedDatabases);
                
                DatabaseJobs.Add(vm);
            }
        }

        /// <summary>
        /// Writes the selected set to the store, inserting a draft or updating an existing set by
        /// Id.
        /// </summary>
        public async Task SaveJob()
        {
            if (SelectedJob == null) return;

            try
            {
                IsBusy = true;
                // The saved database list comes only from the ticked FoundDatabases. For a set
                // never re-tested, these are the stored names added by LoadJobsFromDb.
                var selectedDbs = SelectedJob.FoundDatabases.Where(x => x.IsSelected).Select(x => x.Name).ToList();
                SelectedJob.SelectedDatabases = selectedDbs;

                // Run history fields are copied as well, so saving does not clear the last run
                // shown. EndDate is saved only when HasEndDate is true, and the days come from the
                // ticked DaysOfWeek items.
                var jobToSave = new DatabaseJob
                {
                    Id = SelectedJob.Id,
                    JobName = SelectedJob.JobName,
                    IsEnabled = SelectedJob.IsEnabled,
                    DatabaseType = SelectedJob.DatabaseType,
                    ServerAddress = SelectedJob.ServerAddress,
                    Port = SelectedJob.Port,
                    Username = SelectedJob.Username,
                    Password = SelectedJob.Password,
                    NetworkUsername = SelectedJob.NetworkUsername,
                    NetworkPassword = SelectedJob.NetworkPassword,
                    TargetType = SelectedJob.TargetType,
                    DestinationPath = SelectedJob.DestinationPath,
                    Strategy = SelectedJob.Strategy,
                    MaxVersionsToKeep = SelectedJob.MaxVersionsToKeep,
                    InstanceName = SelectedJob.InstanceName,
                    UseWindowsAuth = SelectedJob.UseWindowsAuth,
                    IsSidSelected = SelectedJob.IsSidSelected,
                    Sid = SelectedJob.Sid,
                    ServiceName = SelectedJob.ServiceName,
                    DatabasePath = SelectedJob.DatabasePath,
                    MaintenanceDb = SelectedJob.MaintenanceDb,
                    Db2Instance = SelectedJob.Db2Instance,
                    UseSsl = SelectedJob.UseSsl,
                    LastRun = SelectedJob.LastRun,
                    LastStatus = SelectedJob.LastStatus,
                    LastError = SelectedJob.LastError,
                    LastDuration = SelectedJob.LastDuration,
                    LastBackupSize = SelectedJob.LastBackupSize,
                    UseEncryption = SelectedJob.UseEncrypt,
                    UseCompression = SelectedJob.UseCompression,
                    EncryptionKey = SelectedJob.EncryptionKey,
                    IsChunkingEnabled = SelectedJob.IsChunkingEnabled,
                    ChunkThreshold = SelectedJob.ChunkThreshold,
                    FileRetentionDays = SelectedJob.FileRetentionDays,
                    DatabaseRetentionDays = SelectedJob.DatabaseRetentionDays,
                    SelectedDatabases = selectedDbs,
                    SelectedDaysOfWeek = SelectedJob.DaysOfWeek.Where(x => x.IsSelected).Select(x => x.DayName).ToList(),
                    ScheduleType = SelectedJob.ScheduleType,
                    StartTime = SelectedJob.StartTime,
                    StartDate = SelectedJob.StartDate.DateTime,
                    EndDate = SelectedJob.HasEndDate ? SelectedJob.EndDate?.DateTime : null,
                    HasEndDate = SelectedJob.HasEndDate,
                    DayOfMonth = SelectedJob.DayOfMonth
                };

                // The write runs on a worker thread with its own context. Upsert inserts when no
                // record has the Id and updates otherwise.
                await Task.Run(() =>
                {
                    using var context = new LocalDbContext();
                    context.DatabaseJobs.Upsert(jobToSave);
                });
                
                // A draft takes the id that the upsert left on jobToSave, which turns on Run Now
                // for it.
                if (SelectedJob.Id == Guid.Empty)
                {
                    SelectedJob.Id = jobToSave.Id;
                }

                // Drafts are not in the list until here. Existing sets are already present and are
                // not added twice.
                if (!DatabaseJobs.Any(x => x.Id == SelectedJob.Id))
                {
                    DatabaseJobs.Add(SelectedJob);
                }

                // The saved days become the set's stored days, which the next selection ticks.
                SelectedJob.SelectedDaysOfWeek = jobToSave.SelectedDaysOfWeek;
                // The saved state becomes the new baseline, and edit mode ends only after a
                // successful write.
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

        /// <summary>
        /// Asks for confirmation first. Declining changes nothing.
        /// </summary>
        public async Task DeleteJob()
        {
            if (SelectedJob == null) return;

            bool confirm = await _dialogService.ShowConfirmAsync("Kayıt Silme", $"'{SelectedJob.JobName}' isimli yedekleme setini silmek istediğinize emin misiniz?", 450, 150);
            
            if (!confirm) return;

            try
            {
                IsBusy = true;
                // The record is deleted by Id on a worker thread. The list and selection change
                // only after the delete returns without an exception.
                await Task.Run(() =>
                {
                    using var context = new LocalDbContext();
                    context.DatabaseJobs.Delete(SelectedJob.Id);
                });
                
                DatabaseJobs.Remove(SelectedJob);
                // Clearing the selection hides the detail panel and disables Delete and Run Now.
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

        /// <summary>
        /// Drops unsaved edits. A draft returns to the earlier selection, which may be null, and an
        /// existing set is replaced by a copy of its baseline.
        /// </summary>
        private void CancelEdit()
        {
            if (SelectedJob?.Id == Guid.Empty)
            {
                // Yeni eklenen boş taslak iptalse, bir önceki aktif elemana dön/başta boş kalsın
                SelectedJob = _previousSelectedJob;
            }
            else if (_originalValues != null)
            {
                // The edited object is swapped out of the list for a clone of the baseline, so
                // edits on it are discarded. Cloning again keeps _originalValues itself unchanged,
                // and the setter then takes its own clone. A set missing from the list keeps its
                // edits.
                int index = DatabaseJobs.IndexOf(SelectedJob);
                if (index != -1)
                {
                    DatabaseJobs[index] = _originalValues.Clone();
                    SelectedJob = DatabaseJobs[index];
                }
            }
            
            // Edit mode ends in every branch, including when no baseline existed.
            IsEditMode = false;
            _previousSelectedJob = null;
            this.RaisePropertyChanged(nameof(SelectedJob));
            this.RaisePropertyChanged(nameof(IsDetailVisible));
        }

        /// <summary>
        /// For a Network target, checks write access to the typed path. For other targets, opens a
        /// folder picker and takes the chosen folder.
        /// </summary>
        public async Task BrowseDestinationAction()
        {
            if (SelectedJob == null) return;
            
            if (SelectedJob.TargetType == BackupTargetType.Network)
            {
                if (string.IsNullOrWhiteSpace(SelectedJob.DestinationPath))
                {
                    await _dialogService.ShowErrorAsync("Eksik Bilgi", "Lütfen önce bir ağ yolu girin.", 450, 150);
                    return;
                }

                try 
                {
                    // A probe file with a random name is written and then deleted. Any exception
                    // from either step is reported with its message.
                    var testFile = System.IO.Path.Combine(SelectedJob.DestinationPath, $"test_{Guid.NewGuid()}.tmp");
                    await System.IO.File.WriteAllTextAsync(testFile, "access_test");
                    System.IO.File.Delete(testFile);
                    await _dialogService.ShowInfoAsync("Başarılı", "Ağ klasörüne erişim ve yazma yetkisi doğrulandı.", 450, 150);
                }
                catch (Exception ex)
                {
                    await _dialogService.ShowErrorAsync("Bağlantı Hatası", $"Erişim sağlanamadı.\nDetay: {ex.Message}", 450, 150);
                }
            }
            else
            {
                // Without a classic desktop lifetime or a top-level window, the method returns
                // without a picker.
                var desktop = Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
                if (desktop == null) return;

                var topLevel = TopLevel.GetTopLevel(desktop.MainWindow);
                if (topLevel == null) return;

                var storage = topLevel.StorageProvider;
                var result = await storage.OpenFolderPickerAsync(new Avalonia.Platform.Storage.FolderPickerOpenOptions
                {
                    Title = "Veritabanı Yedek Hedefini Seçin",
                    AllowMultiple = false
                });

                if (result != null && result.Count > 0)
                {
                    // Only the first chosen folder is used, as its local file system path. Picking
                    // a folder marks the screen edited.
                    SelectedJob.DestinationPath = result[0].Path.LocalPath;
                    IsEditMode = true;
                }
            }
        }

        /// <summary>
        /// Builds a DatabaseJob from the on-screen values for connection testing. Unlike SaveJob's
        /// mapping, it leaves run history, compression, encryption and chunking fields unset, and
        /// it tolerates a null DaysOfWeek.
        /// </summary>
        private DatabaseJob MapToDomainModel(DatabaseJobViewModel vm)
        {
            return new DatabaseJob
            {
                Id = vm.Id,
                JobName = vm.JobName,
                IsEnabled = vm.IsEnabled,
                DatabaseType = vm.DatabaseType,
                ServerAddress = vm.ServerAddress,
                Port = vm.Port,
                Username = vm.Username,
                Password = vm.Password,
                NetworkUsername = vm.NetworkUsername,
                NetworkPassword = vm.NetworkPassword,
                InstanceName = vm.InstanceName,
                UseWindowsAuth = vm.UseWindowsAuth,
                MaintenanceDb = vm.MaintenanceDb,
                UseSsl = vm.UseSsl,
                IsSidSelected = vm.IsSidSelected,
                Sid = vm.Sid,
                ServiceName = vm.ServiceName,
                DatabasePath = vm.DatabasePath,
                Db2Instance = vm.Db2Instance,
                TargetType = vm.TargetType,
                DestinationPath = vm.DestinationPath,
                Strategy = vm.Strategy,
                SelectedDatabases = vm.FoundDatabases.Where(x => x.IsSelected).Select(x => x.Name).ToList(),
                SelectedDaysOfWeek = vm.DaysOfWeek?.Where(x => x.IsSelected).Select(x => x.DayName).ToList() ?? new(),
                FileRetentionDays = vm.FileRetentionDays,
                DatabaseRetentionDays = vm.DatabaseRetentionDays,
                ScheduleType = vm.ScheduleType,
                StartTime = vm.StartTime,
                StartDate = vm.StartDate.DateTime,
                EndDate = vm.HasEndDate ? vm.EndDate?.DateTime : null,
                HasEndDate = vm.HasEndDate,
                DayOfMonth = vm.DayOfMonth,
                MaxVersionsToKeep = vm.MaxVersionsToKeep
            };
        }

        /// <summary>
        /// SQL Server offers Full, Differential and Log; every other engine offers Full only. If
        /// the set's strategy is not offered, it falls back to the first entry; for example,
        /// Differential becomes Full after switching to MySql.
        /// </summary>
        private void UpdateAvailableStrategies(DatabaseType type)
        {
            var strategies = new List<BackupStrategy>();
            switch (type)
            {
                case DatabaseType.SqlServer:
                    strategies.Add(BackupStrategy.Full);
                    strategies.Add(BackupStrategy.Differential);
                    strategies.Add(BackupStrategy.Log);
                    break;
                case DatabaseType.PostgreSql:
                case DatabaseType.MySql:
                case DatabaseType.Oracle:
                case DatabaseType.Firebird:
                case DatabaseType.Db2:
                default:
                    strategies.Add(BackupStrategy.Full);
                    break;
            }
            AvailableStrategies = new ObservableCollection<BackupStrategy>(strategies);
            if (SelectedJob != null && !AvailableStrategies.Contains(SelectedJob.Strategy))
            {
                SelectedJob.Strategy = AvailableStrategies.First();
            }
        }

        /// <summary>
        /// Null duration shows "0 sn". Under a minute shows whole seconds, so 45 s gives "45
        /// saniye". Otherwise whole minutes and the seconds part are shown, so 75 s gives "1 dk 15
        /// sn".
        /// </summary>
        public string FormattedDuration => SelectedJob?.LastDuration == null ? "0 sn" : 
            SelectedJob.LastDuration.Value.TotalMinutes < 1 ? $"{(int)SelectedJob.LastDuration.Value.TotalSeconds} saniye" : 
            $"{(int)SelectedJob.LastDuration.Value.TotalMinutes} dk {SelectedJob.LastDuration.Value.Seconds} sn";

        /// <summary>
        /// Statuses other than Completed and Failed show gray.
        /// </summary>
        public Avalonia.Media.IImmutableSolidColorBrush LastStatusColor => SelectedJob == null ? Avalonia.Media.Brushes.Transparent :
            SelectedJob.LastStatus switch
            {
                BackupJobStatus.Completed => Avalonia.Media.Brushes.Green,
                BackupJobStatus.Failed => Avalonia.Media.Brushes.Red,
                _ => Avalonia.Media.Brushes.Gray
            };

        /// <summary>
        /// Uses the current culture's month names. A missing set or last run shows "-".
        /// </summary>
        public string FormattedLastRun => SelectedJob?.LastRun?.ToString("dd MMMM yyyy HH:mm") ?? "-";
    }
}
