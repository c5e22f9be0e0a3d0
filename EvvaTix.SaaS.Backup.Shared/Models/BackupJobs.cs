/*
 * Defines the data that describes backup jobs and follows them through a run. File and database
 * jobs share a base holding schedule, retention and transfer settings. BackupJobContext carries
 * one run's options into the work and BackupProgressReport reports its progress. JobState,
 * BackupJobHistory, JobDetailModel and PassedJob record live state, finished runs, display details
 * and missed schedules. Apart from the shallow Clone, the only computed member is
 * PassedJob.DelayDuration.
 */
using EvvaTix.SaaS.Backup.Shared.Abstractions;
using EvvaTix.SaaS.Backup.Shared.Enums;

namespace EvvaTix.SaaS.Backup.Shared.Models;

/// <summary>
/// Fields shared by file and database jobs: schedule, target, retention, last run, transfer
/// options. Lists start empty, never null.
/// </summary>
public abstract class BackupJobBase : ISchedulableJob
{
    /// <summary>
    /// Guid.Empty until something assigns an id.
    /// </summary>
    public Guid Id { get; set; }
    public string JobName { get; set; } = string.Empty;
    public bool IsEnabled { get; set; } = true;
    public string Username { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string DestinationPath { get; set; } = string.Empty;

    public ScheduleType ScheduleType { get; set; } = ScheduleType.Daily;
    public TimeSpan StartTime { get; set; }
    /// <summary>
    /// Evaluated at construction, so a job built on one day and saved later keeps its creation day;
    /// the time part is midnight.
    /// </summary>
    public DateTime StartDate { get; set; } = DateTime.Today;
    public DateTime? EndDate { get; set; }
    /// <summary>
    /// EndDate and HasEndDate are separate values, and nothing here keeps them in step, so EndDate
    /// may hold a date while HasEndDate is false.
    /// </summary>
    public bool HasEndDate { get; set; }
    /// <summary>
    /// Defaults to 1, a day that every month has.
    /// </summary>
    public int DayOfMonth { get; set; } = 1;
    /// <summary>
    /// Days are stored as strings, so the type does not constrain their spelling.
    /// </summary>
    public List<string> SelectedDaysOfWeek { get; set; } = new();

    public int MaxVersionsToKeep { get; set; }
    public int FileRetentionDays { get; set; }
    public int DatabaseRetentionDays { get; set; }

    public DateTime? LastRun { get; set; }
    public BackupJobStatus LastStatus { get; set; }
    public TimeSpan? LastDuration { get; set; }
    public string? LastError { get; set; }

    public bool UseEncryption { get; set; }
    public bool UseCompression { get; set; }
    public string EncryptionKey { get; set; } = string.Empty;
    public bool IsChunkingEnabled { get; set; }
    /// <summary>In megabytes.</summary>
    public long ChunkThreshold { get; set; }
    public bool EnableResumeUpload { get; set; } = true;
    public bool EnableAutoRetry { get; set; } = true;
    /// <summary>Total upload attempts when auto retry is on.</summary>
    public int RetryCount { get; set; } = 3;
    public int RetryDelaySeconds { get; set; } = 5;
}

public class DocumentJob : BackupJobBase
{
    public List<string> SourcePaths { get; set; } = new();
    public BackupTargetType BackupTargetType { get; set; }
    public string ExcludeExtensions { get; set; } = string.Empty;
    public bool IncludeSubdirectories { get; set; } = true;
}

public class DatabaseJob : BackupJobBase
{
    /// <summary>
    /// Named TargetType here, while DocumentJob calls its value of the same enum BackupTargetType.
    /// </summary>
    public BackupTargetType TargetType { get; set; }
    public DatabaseType DatabaseType { get; set; }
    public string ServerAddress { get; set; } = string.Empty;
    /// <summary>
    /// 0 by default; nothing here picks a port from DatabaseType.
    /// </summary>
    public int Port { get; set; }
    public string NetworkUsername { get; set; } = string.Empty;
    public string NetworkPassword { get; set; } = string.Empty;
    public string InstanceName { get; set; } = string.Empty;
    public bool UseWindowsAuth { get; set; }
    public bool IsSidSelected { get; set; }
    public string Sid { get; set; } = string.Empty;
    public string ServiceName { get; set; } = string.Empty;
    public string DatabasePath { get; set; } = string.Empty;
    public string MaintenanceDb { get; set; } = string.Empty;
    public string Db2Instance { get; set; } = string.Empty;
    public bool UseSsl { get; set; }
    public BackupStrategy Strategy { get; set; }
    public long LastBackupSize { get; set; }
    public List<string> SelectedDatabases { get; set; } = new();
}

/// <summary>A database found on a server, as offered for selection.</summary>
public class DatabaseSelectionItem
{
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Size is already text, so sorting on it orders strings, not numbers.
    /// </summary>
    public string Size { get; set; } = string.Empty;
    public bool IsSystemDb { get; set; }
    public bool IsSelected { get; set; }
}

/// <summary>
/// Everything one run needs; Clone gives a shallow copy so a file run can change its own copy.
/// </summary>
public class BackupJobContext
{
    public Guid JobId { get; set; }
    public Guid BackupSetId { get; set; }
    public string JobLabel { get; set; } = string.Empty;
    public string WorkingDirectory { get; set; } = string.Empty;
    /// <summary>
    /// A reference type, so Clone copies only the reference and the clone shares this list with the
    /// original.
    /// </summary>
    public List<string> DatabaseNames { get; set; } = new();
    public BackupStrategy Strategy { get; set; }
    public bool UseCompression { get; set; }
    public bool EncryptBeforeTransfer { get; set; }
    public string EncryptionKey { get; set; } = string.Empty;
    public bool IsChunkingEnabled { get; set; }
    public long ChunkThreshold { get; set; }
    public int MaxParallelUploads { get; set; }
    public bool IsResume { get; set; }
    public bool EnableResumeUpload { get; set; }
    public bool EnableAutoRetry { get; set; }
    public int RetryCount { get; set; }
    public int RetryDelaySeconds { get; set; }
    public int? EstimatedChunkCount { get; set; }
    /// <summary>
    /// Copied by value in Clone, yet both copies observe the same cancellation source.
    /// </summary>
    public CancellationToken CancellationToken { get; set; }

    /// <summary>
    /// MemberwiseClone copies every field: strings and value types become independent, but
    /// DatabaseNames stays one shared list object. Assigning a new list to the clone leaves the
    /// original untouched, while adding items to the shared list changes both.
    /// </summary>
    public BackupJobContext Clone() => (BackupJobContext)MemberwiseClone();
}

public class BackupProgressReport
{
    public BackupProgressReport() { }

    /// <summary>
    /// Leaves IsResume false; a resumed run has to set it after construction.
    /// </summary>
    public BackupProgressReport(double percent, string message, BackupJobStatus status, string? currentItem = null)
    {
        Percent = percent;
        Message = message;
        Status = status;
        CurrentItem = currentItem;
    }

    public double Percent { get; set; }
    public string Message { get; set; } = string.Empty;
    public BackupJobStatus Status { get; set; }
    public string? CurrentItem { get; set; }
    public bool IsResume { get; set; }
}

/// <summary>Lifecycle record of one job; JobId is the document id.</summary>
public class JobState
{
    /// <summary>
    /// BsonId makes JobId the LiteDB _id, so a collection holds at most one state per job and an
    /// upsert replaces it.
    /// </summary>
    [LiteDB.BsonId] public Guid JobId { get; set; }
    public string JobType { get; set; } = string.Empty;
    public BackupJobStatus Status { get; set; }
    public bool IsRunning { get; set; }
    public int Progress { get; set; }
    public string Message { get; set; } = string.Empty;
    public string? Error { get; set; }
    public DateTime? StartedAtUtc { get; set; }
    public DateTime? CompletedAtUtc { get; set; }
    /// <summary>
    /// Non-nullable, so it stays DateTime.MinValue until set.
    /// </summary>
    public DateTime UpdatedAtUtc { get; set; }
}

/// <summary>A scheduled run that was missed.</summary>
public class PassedJob
{
    public Guid Id { get; set; }
    public Guid JobId { get; set; }
    public string JobName { get; set; } = string.Empty;
    public string JobType { get; set; } = string.Empty;
    public DateTime DetectedAt { get; set; }
    public DateTime PlannedExecutionTime { get; set; }
    public bool IsInQueue { get; set; }

    /// <summary>
    /// Time from the planned run to its detection, e.g. "2 sa 15 dk" or "40 dk".
    /// </summary>
    public string DelayDuration
    {
        get
        {
            // d is negative when DetectedAt comes before the planned time, which gives text such
            // as "-5 dk".
            var d = DetectedAt - PlannedExecutionTime;
            // TotalHours folds whole days into hours, and both parts are truncated. 26 h 30 min 50
            // s is 26.51 hours and gives "26 sa 30 dk"; 59 min 59 s is 0.99 hours and gives "59
            // dk".
            return d.TotalHours >= 1 ? $"{(int)d.TotalHours} sa {d.Minutes} dk" : $"{(int)d.TotalMinutes} dk";
        }
    }
}

public class BackupJobHistory
{
    public Guid JobId { get; set; }
    public string JobName { get; set; } = string.Empty;
    public string JobType { get; set; } = string.Empty;
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public bool IsSuccess { get; set; }
    public string? ErrorMessage { get; set; }
    public long TotalSizeBytes { get; set; }
    public int SuccessCount { get; set; }
    public int FailedCount { get; set; }
    /// <summary>
    /// Stored next to StartTime and EndTime; nothing here keeps it equal to their difference.
    /// </summary>
    public double DurationSeconds { get; set; }
}

public class JobDetailModel
{
    public Guid JobId { get; set; }
    public string JobName { get; set; } = string.Empty;
    /// <summary>
    /// A string here, unlike JobState.Status, which is the BackupJobStatus enum.
    /// </summary>
    public string Status { get; set; } = string.Empty;
    public int Progress { get; set; }
    public string Message { get; set; } = string.Empty;
    public DateTime? StartedAt { get; set; }
    public DateTime? CompletedAt { get; set; }
    public string? Error { get; set; }
}

/// <summary>Queued unit of work for the agent's worker.</summary>
public class WorkerJob { }

public class RetentionPolicy
{
    public int? KeepLastN { get; set; }
    public int? KeepDays { get; set; }
}

/// <summary>Connection options of the SaaS API client.</summary>
public class SaaSClientOptions
{
    public string ApiBaseUrl { get; set; } = string.Empty;
    public Guid ApiKey { get; set; }
}
