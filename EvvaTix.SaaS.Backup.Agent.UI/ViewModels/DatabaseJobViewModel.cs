/*
 * Holds the editable settings of one database backup job for a ReactiveUI view: connection details
 * for several database kinds, the backup target and destination, compression, encryption and
 * chunking options, schedule, retention and the outcome of the last run. Most properties are
 * backed by private fields and set through RaiseAndSetIfChanged, so bound views update when a
 * value changes. The TargetType and ScheduleType setters also announce the read-only Is… flags
 * that are computed from them. The constructor fills seven weekday entries, Clone builds a
 * separate copy whose collections are new objects, and RaiseAllPropertiesChanged refreshes every
 * binding at once.
 */
using System;
using System.Reactive;
using ReactiveUI;
using System.Collections.Generic;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.UI.ViewModels
{
    public class DatabaseJobViewModel : ViewModelBase
    {
        private BackupStrategy _strategy;
        private BackupTargetType _targetType = BackupTargetType.Local;
        private string _destinationPath = "";
        private string _jobName = "Yeni Yedekleme";
        private bool _isEnabled = true;

        /// <summary>
        /// Compression and encryption start off; ChunkThreshold starts at 0, and nothing in this
        /// class checks it against IsChunkingEnabled.
        /// </summary>
        private bool _useCompression = false;
        private bool _useEncrypt = false;
        private string _encryptionKey;
        private bool _isChunkingEnabled;
        private long _chunkThreshold;

        /// <summary>
        /// Not initialised, so it starts at the enum's zero value until the UI or Clone sets it.
        /// </summary>
        private DatabaseType _databaseType;
        private string _serverAddress = "localhost";
        private int _port = 1433;
        private string _username = "";
        private string _password = "";
        private string _instanceName = "";

        private string _networkUsername = "";
        private string _networkPassword = "";

        private bool _useWindowsAuth = false;
        /// <summary>
        /// SID is the default choice, and switching IsSidSelected leaves both Sid and ServiceName
        /// as they are.
        /// </summary>
        private bool _isSidSelected = true;
        private string _sid = "";
        private string _serviceName = "";
        private string _databasePath = "";
        private string _maintenanceDb = "postgres";
        private string _db2Instance = "DB2";

        private bool _useSsl = false;

        /// <summary>
        /// Both retention settings start at 0 because they have no initialiser.
        /// </summary>
        private int _fileRetentionDays;
        private int _databaseRetentionDays;

        /// <summary>
        /// Each new instance gets a fresh Guid. Clone overwrites it with the source's Id, so a
        /// clone and its source share the same identity.
        /// </summary>
        private Guid _id = Guid.NewGuid();
        private ScheduleType _scheduleType = ScheduleType.Daily;
        /// <summary>
        /// A new job defaults to a daily run at 03:00 with no end date. StartDate is the local time
        /// captured when the instance is constructed.
        /// </summary>
        private TimeSpan _startTime = new TimeSpan(3, 0, 0);
        private DateTimeOffset _startDate = DateTimeOffset.Now;
        private DateTimeOffset? _endDate = null;
        private bool _hasEndDate = false;
        private int _dayOfMonth = 1;
        
        /// <summary>
        /// Fixed list of seven entries filled by InitializeDaysOfWeek. It is kept apart from
        /// SelectedDaysOfWeek, and nothing in this class keeps the two in step.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<DaySelection> DaysOfWeek { get; set; } = new();
        private List<string> _selectedDaysOfWeek = new();

        /// <summary>
        /// Databases discovered on the server are held apart from the SelectedDatabases names, and
        /// this class never links the two.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<DatabaseSelectionItem> _foundDatabases = new();
        private List<string> _selectedDatabases = new();

        /// <summary>
        /// Outcome of the most recent run. Clone copies it along with everything else.
        /// </summary>
        private DateTime? _lastRun;
        private BackupJobStatus _lastStatus;
        private string? _lastError;
        private TimeSpan? _lastDuration;
        private long _lastBackupSize;

        public ReactiveCommand<Unit, Unit> RunBackupCommand { get; }

        public DatabaseJobViewModel()
        {
            // Runs before anything else, so DaysOfWeek holds seven entries once construction
            // returns.
            InitializeDaysOfWeek();
            RunBackupCommand = ReactiveCommand.CreateFromTask(async () => 
            {
            });
        }

        public BackupStrategy Strategy 
        { 
            get => _strategy; 
            set => this.RaiseAndSetIfChanged(ref _strategy, value); 
        }

        public BackupTargetType TargetType 
        { 
            get => _targetType; 
            set 
            { 
                // RaiseAndSetIfChanged only notifies when the value really differs. The four
                // derived flags below are announced on every set, even an unchanged one. A new
                // flag that depends on TargetType must be added here, or bound views won't refresh
                // it.
                this.RaiseAndSetIfChanged(ref _targetType, value); 
                this.RaisePropertyChanged(nameof(IsLocalTarget));
                this.RaisePropertyChanged(nameof(IsNetworkTarget));
                this.RaisePropertyChanged(nameof(IsCloud));
                this.RaisePropertyChanged(nameof(IsPathRequired));
            } 
        }

        public string DestinationPath 
        { 
            get => _destinationPath; 
            set => this.RaiseAndSetIfChanged(ref _destinationPath, value); 
        }

        public bool IsLocalTarget => TargetType == BackupTargetType.Local;
        public bool IsCloud => TargetType == BackupTargetType.Cloud;
        public bool IsNetworkTarget => TargetType == BackupTargetType.Network;
        /// <summary>
        /// True for Local and Network. Cloud, or any other enum value, leaves it false.
        /// </summary>
        public bool IsPathRequired => TargetType == BackupTargetType.Local || TargetType == BackupTargetType.Network;

        public string JobName 
        { 
            get => _jobName; 
            set => this.RaiseAndSetIfChanged(ref _jobName, value); 
        }

        public bool IsEnabled 
        { 
            get => _isEnabled; 
            set => this.RaiseAndSetIfChanged(ref _isEnabled, value); 
        }

        public bool UseCompression 
        { 
            get => _useCompression; 
            set => this.RaiseAndSetIfChanged(ref _useCompression, value); 
        }

        public bool UseEncrypt 
        { 
            get => _useEncrypt; 
            set => this.RaiseAndSetIfChanged(ref _useEncrypt, value); 
        }

        public string EncryptionKey 
        { 
            get => _encryptionKey; 
            set => this.RaiseAndSetIfChanged(ref _encryptionKey, value); 
        }

        public bool IsChunkingEnabled
        {
            get => _isChunkingEnabled;
            set => this.RaiseAndSetIfChanged(ref _isChunkingEnabled, value);
        }

        public long ChunkThreshold
        {
            get => _chunkThreshold;
            set => this.RaiseAndSetIfChanged(ref _chunkThreshold, value);
        }

        public DatabaseType DatabaseType 
        { 
            get => _databaseType; 
            set => this.RaiseAndSetIfChanged(ref _databaseType, value); 
        }

        public string ServerAddress 
        { 
            get => _serverAddress; 
            set => this.RaiseAndSetIfChanged(ref _serverAddress, value); 
        }

        public int Port 
        { 
            get => _port; 
            set => this.RaiseAndSetIfChanged(ref _port, value); 
        }

        public string Username 
        { 
            get => _username; 
            set => this.RaiseAndSetIfChanged(ref _username, value); 
        }

        public string Password 
        { 
            get => _password; 
            set => this.RaiseAndSetIfChanged(ref _password, value); 
        }

        public string InstanceName 
        { 
            get => _instanceName; 
            set => this.RaiseAndSetIfChanged(ref _instanceName, value); 
        }

        public bool UseWindowsAuth 
        { 
            get => _useWindowsAuth; 
            set 
            {
                this.RaiseAndSetIfChanged(ref _useWindowsAuth, value); 
                this.RaisePropertyChanged(nameof(UseWindowsAuth));
            }
        }

        public string NetworkUsername 
        { 
            get => _networkUsername; 
            set => this.RaiseAndSetIfChanged(ref _networkUsername, value); 
        }

        public string NetworkPassword 
        { 
            get => _networkPassword; 
            set => this.RaiseAndSetIfChanged(ref _networkPassword, value); 
        }

        public bool IsSidSelected 
        { 
            get => _isSidSelected; 
            set => this.RaiseAndSetIfChanged(ref _isSidSelected, value); 
        }

        public string Sid 
        { 
            get => _sid; 
            set => this.RaiseAndSetIfChanged(ref _sid, value); 
        }

        public string ServiceName 
        { 
            get => _serviceName; 
            set => this.RaiseAndSetIfChanged(ref _serviceName, value); 
        }

        public string DatabasePath 
        { 
            get => _databasePath; 
            set => this.RaiseAndSetIfChanged(ref _databasePath, value); 
        }

        public string MaintenanceDb 
        { 
            get => _maintenanceDb; 
            set => this.RaiseAndSetIfChanged(ref _maintenanceDb, value); 
        }

        public string Db2Instance 
        { 
            get => _db2Instance; 
            set => this.RaiseAndSetIfChanged(ref _db2Instance, value); 
        }

        public bool UseSsl 
        { 
            get => _useSsl; 
            set => this.RaiseAndSetIfChanged(ref _useSsl, value); 
        }

        public int FileRetentionDays 
        { 
            get => _fileRetentionDays; 
            set => this.RaiseAndSetIfChanged(ref _fileRetentionDays, value); 
        }

        public int DatabaseRetentionDays 
        { 
            get => _databaseRetentionDays; 
            set => this.RaiseAndSetIfChanged(ref _databaseRetentionDays, value); 
        }

        /// <summary>
        /// Plain auto-property. Unlike its neighbours it raises no change notification, so a bound
        /// view sees a new value only after RaiseAllPropertiesChanged.
        /// </summary>
        public int MaxVersionsToKeep { get; set; } = 5;

        public Guid Id 
        { 
            get => _id; 
            set => this.RaiseAndSetIfChanged(ref _id, value); 
        }

        public ScheduleType ScheduleType 
        { 
            get => _scheduleType; 
            set 
            {
                // As with TargetType, the derived schedule flags are announced on every set,
                // whether or not the value changed.
                this.RaiseAndSetIfChanged(ref _scheduleType, value); 
                this.RaisePropertyChanged(nameof(IsWeeklySelected));
                this.RaisePropertyChanged(nameof(IsMonthlySelected));
                this.RaisePropertyChanged(nameof(IsHourlySelected));
            }
        }

        /// <summary>
        /// Each flag is true for exactly one ScheduleType. Daily, or any other value, leaves all
        /// three false.
        /// </summary>
        public bool IsWeeklySelected => ScheduleType == ScheduleType.Weekly;
        public bool IsMonthlySelected => ScheduleType == ScheduleType.Monthly;
        public bool IsHourlySelected => ScheduleType == ScheduleType.Hourly;

        public TimeSpan StartTime 
        { 
            get => _startTime; 
            set => this.RaiseAndSetIfChanged(ref _startTime, value); 
        }

        public DateTimeOffset StartDate 
        { 
            get => _startDate; 
            set => this.RaiseAndSetIfChanged(ref _startDate, value); 
        }

        public DateTimeOffset? EndDate 
        { 
            get => _endDate; 
            set => this.RaiseAndSetIfChanged(ref _endDate, value); 
        }

        public bool HasEndDate 
        { 
            get => _hasEndDate; 
            set => this.RaiseAndSetIfChanged(ref _hasEndDate, value); 
        }

        public int DayOfMonth 
        { 
            get => _dayOfMonth; 
            set => this.RaiseAndSetIfChanged(ref _dayOfMonth, value); 
        }

        /// <summary>
        /// Replacing the list raises a notification. Adding to or removing from the existing list
        /// does not, because List&lt;string&gt; has no change events.
        /// </summary>
        public List<string> SelectedDaysOfWeek 
        { 
            get => _selectedDaysOfWeek; 
            set => this.RaiseAndSetIfChanged(ref _selectedDaysOfWeek, value); 
        }

        public System.Collections.ObjectModel.ObservableCollection<DatabaseSelectionItem> FoundDatabases
        {
            get => _foundDatabases;
            set => this.RaiseAndSetIfChanged(ref _foundDatabases, value);
        }

        public List<string> SelectedDatabases 
        { 
            get => _selectedDatabases; 
            set => this.RaiseAndSetIfChanged(ref _selectedDatabases, value); 
        }

        public DateTime? LastRun 
        { 
            get => _lastRun; 
            set => this.RaiseAndSetIfChanged(ref _lastRun, value); 
        }

        public BackupJobStatus LastStatus 
        { 
            get => _lastStatus; 
            set => this.RaiseAndSetIfChanged(ref _lastStatus, value); 
        }

        public string? LastError 
        { 
            get => _lastError; 
            set => this.RaiseAndSetIfChanged(ref _lastError, value); 
        }

        public TimeSpan? LastDuration 
        { 
            get => _lastDuration; 
            set => this.RaiseAndSetIfChanged(ref _lastDuration, value); 
        }

        public long LastBackupSize 
        { 
            get => _lastBackupSize; 
            set => this.RaiseAndSetIfChanged(ref _lastBackupSize, value); 
        }

        private void InitializeDaysOfWeek()
        {
            // Clearing first keeps the count at seven, even if this is called again.
            DaysOfWeek.Clear();
            // Seven display names, Monday first; each starts unselected.
            var days = new[] { "Pazartesi", "Salı", "Çarşamba", "Perşembe", "Cuma", "Cumartesi", "Pazar" };
            foreach (var day in days)
            {
                DaysOfWeek.Add(new DaySelection { DayName = day, IsSelected = false });
            }
        }

        public DatabaseJobViewModel Clone()
        {
            // The initializer goes through the public setters, so each copied value raises its
            // change event on the new instance. The TargetType and ScheduleType setters also
            // announce their derived flags. Copying Id gives the clone the source's identity
            // instead of its own new Guid.
            var clone = new DatabaseJobViewModel
            {
                Id = this.Id,
                JobName = this.JobName,
                IsEnabled = this.IsEnabled,
                DatabaseType = this.DatabaseType,
                ServerAddress = this.ServerAddress,
                Port = this.Port,
                Username = this.Username,
                Password = this.Password,
                NetworkUsername = this.NetworkUsername,
                NetworkPassword = this.NetworkPassword,
                InstanceName = this.InstanceName,
                UseWindowsAuth = this.UseWindowsAuth,
                IsSidSelected = this.IsSidSelected,
                Sid = this.Sid,
                ServiceName = this.ServiceName,
                DatabasePath = this.DatabasePath,
                MaintenanceDb = this.MaintenanceDb,
                Db2Instance = this.Db2Instance,
                UseSsl = this.UseSsl,
                ScheduleType = this.ScheduleType,
                StartTime = this.StartTime,
                StartDate = this.StartDate,
                EndDate = this.EndDate,
                HasEndDate = this.HasEndDate,
                DayOfMonth = this.DayOfMonth,
                TargetType = this.TargetType,
                DestinationPath = this.DestinationPath,
                Strategy = this.Strategy,
                MaxVersionsToKeep = this.MaxVersionsToKeep,
                FileRetentionDays = this.FileRetentionDays,
                DatabaseRetentionDays = this.DatabaseRetentionDays,
                LastRun = this.LastRun,
                LastStatus = this.LastStatus,
                LastError = this.LastError,
                LastDuration = this.LastDuration,
                LastBackupSize = this.LastBackupSize,
                UseCompression = this.UseCompression,
                UseEncrypt = this.UseEncrypt,
                EncryptionKey = this.EncryptionKey,
                IsChunkingEnabled = this.IsChunkingEnabled,
                ChunkThreshold = this.ChunkThreshold
            };

            // Deep copy nested collections
            clone.DaysOfWeek.Clear();
            // The clone's constructor already filled seven unselected days, hence the Clear above.
            // New DaySelection objects keep the selections separate, but OnChanged is the same
            // delegate, so toggling a day on the clone still calls the source's callback.
            foreach (var day in this.DaysOfWeek)
            {
                clone.DaysOfWeek.Add(new DaySelection { DayName = day.DayName, IsSelected = day.IsSelected, OnChanged = day.OnChanged });
            }
            
            // New lists, so adding or removing names on the clone leaves the source's lists
            // untouched.
            clone.SelectedDaysOfWeek = new List<string>(this.SelectedDaysOfWeek);
            clone.SelectedDatabases = new List<string>(this.SelectedDatabases);
            
            clone.FoundDatabases.Clear();
            foreach (var db in this.FoundDatabases)
            {
                // Only Name, Size and IsSelected are carried into fresh items, so toggling a
                // database on the clone leaves the source's item as it was.
                clone.FoundDatabases.Add(new DatabaseSelectionItem
                {
                    Name = db.Name,
                    Size = db.Size,
                    IsSelected = db.IsSelected
                });
            }

            return clone;
        }

        public void RaiseAllPropertiesChanged()
        {
            // By INotifyPropertyChanged convention, an empty property name means all properties
            // changed. Every binding re-reads, including MaxVersionsToKeep and the derived Is…
            // flags.
            this.RaisePropertyChanged(string.Empty);
        }
    }
}
