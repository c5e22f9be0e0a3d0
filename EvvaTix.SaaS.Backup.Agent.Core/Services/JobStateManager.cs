/*
 * Records the lifecycle of backup jobs in the local database's JobStates collection: start,
 * progress updates, completion and failure. Each call loads the state by job id, changes its
 * fields, stamps UpdatedAtUtc and upserts it back. SetRunning and SetProgress create a record when
 * none exists. SetCompleted and SetFailed return silently for an unknown job, so one of the first
 * two must have run for the job beforehand.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services;

public class JobStateManager
{
    private readonly LocalDbContext _db;

    public JobStateManager(LocalDbContext db)
    {
        _db = db;
    }

    public void SetRunning(Guid jobId, string jobType)
    {
        var state = GetOrCreate(jobId, jobType);
        // A started job is marked Running with progress 1.
        state.Status = BackupJobStatus.Running;
        state.IsRunning = true;
        state.Progress = 1;
        state.Message = "Başlatılıyor...";
        state.StartedAtUtc = DateTime.UtcNow;
        state.UpdatedAtUtc = DateTime.UtcNow;

        _db.JobStates.Upsert(state);
    }

    public void SetCompleted(Guid jobId)
    {
        var state = Get(jobId);
        if (state == null) return;

        state.Status = BackupJobStatus.Completed;
        state.IsRunning = false;
        // Completion forces progress to 100, while SetFailed leaves the last reported progress as
        // it was.
        state.Progress = 100;
        state.CompletedAtUtc = DateTime.UtcNow;
        state.UpdatedAtUtc = DateTime.UtcNow;

        _db.JobStates.Upsert(state);
    }

    public void SetFailed(Guid jobId, string error)
    {
        var state = Get(jobId);
        if (state == null) return;

        state.Status = BackupJobStatus.Failed;
        state.IsRunning = false;
        state.Error = error;
        state.CompletedAtUtc = DateTime.UtcNow;
        state.UpdatedAtUtc = DateTime.UtcNow;

        _db.JobStates.Upsert(state);
    }

    public void SetProgress(Guid jobId, int progress, string message)
    {
        var state = Get(jobId);
        if (state == null)
        {
            // A progress report for a job with no record creates one with JobType "unknown";
            // Status keeps whatever default JobState gives it.
            state = new JobState
            {
                JobId = jobId,
                JobType = "unknown",
                IsRunning = true,
                StartedAtUtc = DateTime.UtcNow
            };
        }

        state.Progress = progress;
        state.Message = message;
        state.UpdatedAtUtc = DateTime.UtcNow;
        _db.JobStates.Upsert(state);
    }

    private JobState? Get(Guid jobId)
    {
        return _db.JobStates.FindById(jobId);
    }

    private JobState GetOrCreate(Guid jobId, string jobType)
    {
        // An existing record is reused as is, so SetRunning does not clear an earlier Error or
        // CompletedAtUtc.
        var existing = Get(jobId);
        if (existing != null) return existing;

        return new JobState
        {
            JobId = jobId,
            JobType = jobType
        };
    }
}
