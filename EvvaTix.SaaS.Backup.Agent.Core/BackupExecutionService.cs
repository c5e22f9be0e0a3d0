/*
 * Runs one backup job at a time per job id, handing database jobs to the database manager and
 * document jobs to the file manager. Both methods try to take a slot from the same static map of
 * per-id semaphores without waiting. A second call for an id that is already running, of either
 * kind and from any instance, logs a warning and returns without doing work. A run whose result
 * reports failures is turned into an exception, and every outcome is logged and rethrown to the
 * caller.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Shared.Models;
using Microsoft.Extensions.Logging;

public class BackupExecutionService
{
    private readonly IBackupDatabaseManager _databaseManager;
    private readonly IBackupFileManager _fileManager;
    private readonly ILogger<BackupExecutionService> _logger;
    /// <summary>
    /// Static, so the lock for a job id is shared by every instance of the service; each entry is
    /// created on first use with a single slot.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<Guid, SemaphoreSlim> _jobLocks = new();
    public BackupExecutionService(
        IBackupDatabaseManager databaseManager,
        IBackupFileManager fileManager,
        ILogger<BackupExecutionService> logger)
    {
        _databaseManager = databaseManager;
        _fileManager = fileManager;
        _logger = logger;
    }

    public async Task ExecuteDatabaseJobAsync(Guid jobId, CancellationToken token, IProgress<BackupProgressReport>? progress = null)
    {
        var semaphore = _jobLocks.GetOrAdd(jobId, _ => new SemaphoreSlim(1, 1));

        // A zero timeout makes this a try-acquire, and false means the id is busy. The early
        // return sits outside the try, so no Release runs for a slot that was never taken.
        if (!await semaphore.WaitAsync(TimeSpan.Zero, token))
        {
            _logger.LogWarning(
                "Database job already running {jobId}",
                jobId);
            return;
        }

        try
        {
            token.ThrowIfCancellationRequested();
            _logger.LogInformation("Starting database backup job {jobId}", jobId);
            var result = await _databaseManager.ExecuteAsync(jobId, progress, token);

            // Checked again after the await so that a cancellation arriving during the run is
            // logged as cancelled rather than as completed.
            token.ThrowIfCancellationRequested();
            // The manager reports a failed run in its result rather than throwing.
            if (result.FailedCount > 0) throw new Exception($"{result.FailedCount} hata mevcut.");
            _logger.LogInformation("Database backup completed {jobId}", jobId);
        }
        catch (OperationCanceledException)
        {
            _logger.LogWarning(
                "Database job cancelled {jobId}",
                jobId);

            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Database job crashed {jobId}",
                jobId);

            throw;
        }
        finally
        {
            semaphore.Release();
        }
    }

    public async Task ExecuteDocumentJobAsync(Guid jobId, CancellationToken token, IProgress<BackupProgressReport>? progress = null)
    {
        var semaphore = _jobLocks.GetOrAdd(jobId, _ => new SemaphoreSlim(1, 1));

        if (!await semaphore.WaitAsync(TimeSpan.Zero, token))
        {
            _logger.LogWarning(
                "File job already running {jobId}",
                jobId);
            return;
        }

        try
        {
            token.ThrowIfCancellationRequested();
            _logger.LogInformation("Starting file backup job {jobId}", jobId);

            var result = await _fileManager.ExecuteAsync(jobId, progress, token);

            token.ThrowIfCancellationRequested();
            if (result.FailedCount > 0) throw new Exception($"{result.FailedCount} hata mevcut.");
            _logger.LogInformation("File backup completed {jobId}", jobId);
        }
        catch (OperationCanceledException)
        {
            _logger.LogWarning(
                "File job cancelled {jobId}",
                jobId);

            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "File job crashed {jobId}",
                jobId);

            throw;
        }
        finally
        {
            semaphore.Release();
        }
    }
}
