/*
 * Runs at most one backup per job id at a time, tracks it in JobStateManager and BackupRuntime,
 * and lets it be cancelled from elsewhere. ExecuteAsync takes a per-job semaphore without waiting
 * and registers a linked cancellation source that Cancel looks up. It picks the database or
 * document path by jobType and feeds progress reports into both the state manager and the runtime.
 * The lock and token dictionaries are static, so the one-at-a-time rule and cancellation apply
 * across every coordinator instance in the process. Whatever the outcome, the finally block stops
 * the runtime entry, unregisters the token and releases the semaphore.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Runtime;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services;

public class JobExecutionCoordinator
{
    private readonly BackupExecutionService _execution;
    private readonly JobStateManager _stateManager;
    private readonly BackupRuntime _runtime;
    private readonly DatabaseService _databaseService;
    private readonly ILogger<JobExecutionCoordinator> _logger;

    /// <summary>
    /// One semaphore per job id, created on first use and kept for the life of the process.
    /// </summary>
    private static readonly ConcurrentDictionary<Guid, SemaphoreSlim> _locks = new();
    private static readonly ConcurrentDictionary<Guid, CancellationTokenSource> _runningTokens = new();

    public JobExecutionCoordinator(
        BackupExecutionService execution,
        JobStateManager stateManager,
        BackupRuntime runtime,
        DatabaseService databaseService,
        ILogger<JobExecutionCoordinator> logger)
    {
        _execution = execution;
        _stateManager = stateManager;
        _runtime = runtime;
        _databaseService = databaseService;
        _logger = logger;
    }

    // =========================
    // CONCURRENCY-SAFE EXECUTE
    // =========================
    public async Task ExecuteAsync(Guid jobId, string jobType, CancellationToken token)
    {
        var semaphore = _locks.GetOrAdd(jobId, _ => new SemaphoreSlim(1, 1));

        // A zero timeout makes a second request return immediately instead of queueing behind the
        // running one; the running set's state is left as it is.
        if (!await semaphore.WaitAsync(0, token))
        {
            _logger.LogWarning("Job already running {jobId}", jobId);
            return;
        }

        // The linked source fires when either the caller's token is cancelled or Cancel is called
        // for this job.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(token);
        _runningTokens[jobId] = cts;

        try
        {
            _logger.LogInformation("Starting job {jobId}", jobId);

            _stateManager.SetRunning(jobId, jobType);
            _stateManager.SetProgress(jobId, 1, "Başlatılıyor...");

            // Any jobType other than "database" is treated as a document job; if the job record is
            // missing, a null name is passed to StartJob.
            var jobName = jobType == "database"
                ? _databaseService.GetDatabaseJobById(jobId)?.JobName
                : _databaseService.GetDocumentJobById(jobId)?.JobName;
            _runtime.StartJob(jobId, jobName);

            var progress = new Progress<BackupProgressReport>(report =>
            {
                // Math.Round rounds halves to even, so 2.5 becomes 2; the result is then clamped,
                // so 103.7 gives 100 and -1 gives 0.
                var percent = (int)Math.Round(report.Percent);
                percent = Math.Clamp(percent, 0, 100);

                _stateManager.SetProgress(jobId, percent, report.Message);
                _runtime.UpdateProgress(jobId, report);
            });

            if (jobType == "database")
            {
                await _execution.ExecuteDatabaseJobAsync(jobId, cts.Token, progress);
            }
            else
            {
                await _execution.ExecuteDocumentJobAsync(jobId, cts.Token, progress);
            }

            _stateManager.SetCompleted(jobId);
            _logger.LogInformation("Job completed {jobId}", jobId);
        }
        catch (OperationCanceledException)
        {
            _logger.LogWarning("Job cancelled {jobId}", jobId);

            // Cancellation is recorded as a failure with the message "Cancelled", which makes the
            // job eligible for JobRetryService.
            _stateManager.SetProgress(jobId, 0, "İptal edildi");
            _stateManager.SetFailed(jobId, "Cancelled");

            _runtime.StopJob(jobId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Job failed {jobId}", jobId);
            _stateManager.SetFailed(jobId, ex.Message);
        }
        finally
        {
            _runtime.StopJob(jobId);

            // Removing the token before releasing the semaphore keeps this run from deleting a
            // source that a following run of the same job has just registered.
            _runningTokens.TryRemove(jobId, out _);
            semaphore.Release();
        }
    }

    // =========================
    // CANCEL
    // =========================
    public void Cancel(Guid jobId)
    {
        // Only a run currently inside ExecuteAsync can be cancelled; for an idle or unknown job
        // this only logs a warning.
        if (_runningTokens.TryGetValue(jobId, out var cts))
        {
            _logger.LogInformation("Cancelling job {jobId}", jobId);
            cts.Cancel();
        }
        else
        {
            _logger.LogWarning("Cancel requested but job not found {jobId}", jobId);
        }
    }
}
