/*
 * Editable state for one document backup job: identity, source folders, destination and
 * credentials, compression and encryption options, schedule, retention and last-run results. Most
 * properties store through ReactiveUI's RaiseAndSetIfChanged, so bindings hear about a change only
 * when the value actually differs. The TargetType and ScheduleType setters also re-raise their
 * computed flags, which have no backing fields of their own. The constructor seeds DaysOfWeek with
 * seven unselected day entries, starting on Monday. Clone builds a separate instance: it copies
 * scalars in an initializer and rebuilds each collection item by item, so edits to a copy's
 * collections leave the original alone.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EvvaTix.SaaS.Backup.Shared.Enums;
using ReactiveUI;

namespace EvvaTix.SaaS.Backup.Agent.UI.ViewModels;

public class DocumentJobViewModel : ViewModelBase
{
    // ===== Temel Kimlik ve Durum =====
    private Guid _id = Guid.NewGuid();
    /// <summary>
    /// Each instance gets a fresh Guid. Clone overwrites it, so a copy keeps the same identity as
    /// its source.
    /// </summary>
    public Guid Id { get => _id; set => this.RaiseAndSetIfChanged(ref _id, value); }

    private string _jobName = "Yeni Doküman Yedeği";
    public string JobName { get => _jobName; set => this.RaiseAndSetIfChanged(ref _jobName, value); }

    private bool _isEnabled = true;
    public bool IsEnabled { get => _isEnabled; set => this.RaiseAndSetIfChanged(ref _isEnabled, value); }

    // ===== Kaynak Secimi =====
    public ObservableCollection<string> SourcePaths { get; set; } = new();

    // ===== Hedef Secimi =====
    private string _destinationPath = string.Empty;
    public string DestinationPath { get => _destinationPath; set => this.RaiseAndSetIfChanged(ref _destinationPath, value); }

    /// <summary>
    /// This plain auto-property defaults to Local and raises no change notification. It is separate
    /// from TargetType, whose field starts at the enum's default value.
    /// </summary>
    public BackupTargetType BackupTargetType { get; set; } = BackupTargetType.Local;

    private BackupTargetType _targetType;
    public BackupTargetType TargetType
    {
        get => _targetType;
        set
        {
            // The four derived flags are raised after the stored value, and raised
            // unconditionally. Without these calls, bindings to IsLocalTarget and the others would
            // never refresh, because those getters are computed.
            this.RaiseAndSetIfChanged(ref _targetType, value);
            this.RaisePropertyChanged(nameof(IsLocalTarget));
            this.RaisePropertyChanged(nameof(IsNetworkTarget));
            this.RaisePropertyChanged(nameof(IsCloud));
            this.RaisePropertyChanged(nameof(IsPathRequired));
        }
    }
    public bool IsLocalTarget => TargetType == BackupTargetType.Local;
    public bool IsCloud => TargetType == BackupTargetType.Cloud;
    public bool IsNetworkTarget => TargetType == BackupTargetType.Network;
    /// <summary>
    /// Local and Network need a path; Cloud does not. For example, TargetType = Cloud gives IsCloud
    /// true and IsPathRequired false.
    /// </summary>
    public bool IsPathRequired => TargetType == BackupTargetType.Local || TargetType == BackupTargetType.Network;

    /// <summary>
    /// Network Share hedefleri icin ek parametreler.
    /// </summary>
    public string Username { get => _username; set => this.RaiseAndSetIfChanged(ref _username, value); }
    private string _username = "";

    public string Password { get => _password; set => this.RaiseAndSetIfChanged(ref _password, value); }
    private string _password = "";

    // ===== Secenekler =====
    private bool _useCompression;
    public bool UseCompression { get => _useCompression; set => this.RaiseAndSetIfChanged(ref _useCompression, value); }

    private bool _useEncrypt;
    public bool UseEncrypt { get => _useEncrypt; set => this.RaiseAndSetIfChanged(ref _useEncrypt, value); }

    /// <summary>
    /// This field has no initializer, so it starts as null, unlike the other string fields here,
    /// which start as empty or preset text.
    /// </summary>
    private string _encryptionKey;
    public string EncryptionKey { get => _encryptionKey; set => this.RaiseAndSetIfChanged(ref _encryptionKey, value); }

    public bool IsChunkingEnabled { get => _isChunkingEnabled; set => this.RaiseAndSetIfChanged(ref _isChunkingEnabled, value); }
    private bool _isChunkingEnabled;

    public long ChunkThreshold { get => _chunkThreshold; set => this.RaiseAndSetIfChanged(ref _chunkThreshold, value); }
    private long _chunkThreshold;

    /// <summary>
    /// The extensions are kept as one comma-separated string. This class only stores it and never
    /// splits it.
    /// </summary>
    public string ExcludeExtensions { get => _excludeExtensions; set => this.RaiseAndSetIfChanged(ref _excludeExtensions, value); }
    private string _excludeExtensions = ".tmp, .log, .bak";

    public bool IncludeSubdirectories { get => _includeSubdirectories; set => this.RaiseAndSetIfChanged(ref _includeSubdirectories, value); }
    private bool _includeSubdirectories = true;

    public bool IsIncremental { get => _isIncremental; set => this.RaiseAndSetIfChanged(ref _isIncremental, value); }
    private bool _isIncremental;

    public bool KeepVersions { get => _keepVersions; set => this.RaiseAndSetIfChanged(ref _keepVersions, value); }
    private bool _keepVersions;

    // ===== Zamanlama =====
    public ScheduleType ScheduleType
    {
        get => _scheduleType;
        set
        {
            // This follows the same pattern as TargetType. With the default Daily, all three flags
            // below are false.
            this.RaiseAndSetIfChanged(ref _scheduleType, value);
            this.RaisePropertyChanged(nameof(IsWeeklySelected));
            this.RaisePropertyChanged(nameof(IsMonthlySelected));
            this.RaisePropertyChanged(nameof(IsHourlySelected));
        }
    }
    private ScheduleType _scheduleType = ScheduleType.Daily;

    public bool IsHourlySelected => ScheduleType == ScheduleType.Hourly;
    public bool IsWeeklySelected => ScheduleType == ScheduleType.Weekly;
    public bool IsMonthlySelected => ScheduleType == ScheduleType.Monthly;

    public TimeSpan StartTime { get => _startTime; set => this.RaiseAndSetIfChanged(ref _startTime, value); }
    /// <summary>
    /// The default start time is 03:00:00.
    /// </summary>
    private TimeSpan _startTime = new(3, 0, 0);

    public DateTimeOffset StartDate { get => _startDate; set => this.RaiseAndSetIfChanged(ref _startDate, value); }
    /// <summary>
    /// Captured at construction, so each new instance gets the current local time. Clone copies the
    /// source's value over it.
    /// </summary>
    private DateTimeOffset _startDate = DateTimeOffset.Now;

    public DateTimeOffset? EndDate { get => _endDate; set => this.RaiseAndSetIfChanged(ref _endDate, value); }
    private DateTimeOffset? _endDate;

    /// <summary>
    /// HasEndDate and EndDate are set independently; changing one does not touch the other.
    /// </summary>
    public bool HasEndDate { get => _hasEndDate; set => this.RaiseAndSetIfChanged(ref _hasEndDate, value); }
    private bool _hasEndDate;

    /// <summary>
    /// The default is 1, and the setter applies no range check.
    /// </summary>
    public int DayOfMonth { get => _dayOfMonth; set => this.RaiseAndSetIfChanged(ref _dayOfMonth, value); }
    private int _dayOfMonth = 1;

    /// <summary>
    /// This list is separate from DaysOfWeek, and nothing in this class keeps the two in step.
    /// </summary>
    public List<string> SelectedDaysOfWeek { get => _selectedDaysOfWeek; set => this.RaiseAndSetIfChanged(ref _selectedDaysOfWeek, value); }
    private List<string> _selectedDaysOfWeek = new();

    public ObservableCollection<DaySelection> DaysOfWeek { get; set; } = new();

    // ===== Saklama =====
    public int MaxVersionsToKeep { get; set; } = 10;
    public int FileRetentionDays { get => _fileRetentionDays; set => this.RaiseAndSetIfChanged(ref _fileRetentionDays, value); }
    private int _fileRetentionDays;

    public int DatabaseRetentionDays { get => _databaseRetentionDays; set => this.RaiseAndSetIfChanged(ref _databaseRetentionDays, value); }
    private int _databaseRetentionDays;

    // ===== Anlik Durum / Takip =====
    public DateTimeOffset? LastRun { get => _lastRun; set => this.RaiseAndSetIfChanged(ref _lastRun, value); }
    private DateTimeOffset? _lastRun;

    public BackupJobStatus LastStatus { get => _lastStatus; set => this.RaiseAndSetIfChanged(ref _lastStatus, value); }
    private BackupJobStatus _lastStatus;

    public TimeSpan? LastDuration { get => _lastDuration; set => this.RaiseAndSetIfChanged(ref _lastDuration, value); }
    private TimeSpan? _lastDuration;

    public string? LastError { get => _lastError; set => this.RaiseAndSetIfChanged(ref _lastError, value); }
    private string? _lastError;

    public DocumentJobViewModel()
    {
        // Because this runs here, every instance, including copies made by Clone, starts with
        // seven day entries.
        InitializeDaysOfWeek();
    }

    private void InitializeDaysOfWeek()
    {
        // Clearing first means the method leaves exactly seven entries even if it runs on a filled
        // collection.
        DaysOfWeek.Clear();
        var names = new[]
        {
            "Pazartesi", "Salı", "Çarşamba", "Perşembe", "Cuma", "Cumartesi", "Pazar"
        };
        foreach (var name in names)
        {
            // IsSelected is set inside the object initializer while OnChanged is still null, so no
            // callback fires. OnChanged stays unassigned afterwards.
            DaysOfWeek.Add(new DaySelection { DayName = name, IsSelected = false });
        }
    }

    public DocumentJobViewModel Clone()
    {
        // The initializer runs each setter in the listed order. The TargetType and ScheduleType
        // setters therefore raise their derived flags on the new copy.
        var copy = new DocumentJobViewModel
        {
            Id = Id,
            JobName = JobName,
            IsEnabled = IsEnabled,
            TargetType = TargetType,
            Username = Username,
            Password = Password,
            BackupTargetType = BackupTargetType,
            DestinationPath = DestinationPath,
            ExcludeExtensions = ExcludeExtensions,
            IncludeSubdirectories = IncludeSubdirectories,
            IsIncremental = IsIncremental,
            KeepVersions = KeepVersions,
            ScheduleType = ScheduleType,
            StartTime = StartTime,
            StartDate = StartDate,
            EndDate = EndDate,
            HasEndDate = HasEndDate,
            DayOfMonth = DayOfMonth,
            MaxVersionsToKeep = MaxVersionsToKeep,
            FileRetentionDays = FileRetentionDays,
            DatabaseRetentionDays = DatabaseRetentionDays,
            LastRun = LastRun,
            LastStatus = LastStatus,
            LastDuration = LastDuration,
            LastError = LastError,
            UseCompression = UseCompression,
            UseEncrypt = UseEncrypt,
            EncryptionKey = EncryptionKey,
            IsChunkingEnabled = IsChunkingEnabled,
            ChunkThreshold = ChunkThreshold
        };

        // Paths go into the copy's own collection rather than sharing the instance, so adding or
        // removing a path on one job leaves the other unchanged.
        foreach (var path in SourcePaths)
        {
            copy.SourcePaths.Add(path);
        }

        // This removes the seven default entries the copy's constructor added. Without it, the
        // copy would hold fourteen days.
        copy.DaysOfWeek.Clear();
        foreach (var day in DaysOfWeek)
        {
            // Only the name and the selected state carry over. OnChanged is not copied, so any
            // callback must be attached to the copy's days again.
            copy.DaysOfWeek.Add(new DaySelection { DayName = day.DayName, IsSelected = day.IsSelected });
        }

        // A new list is made so that adding to or removing from either job's list does not affect
        // the other.
        copy.SelectedDaysOfWeek = new List<string>(SelectedDaysOfWeek);
        return copy;
    }
}
