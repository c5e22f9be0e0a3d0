/*
 * Tracks backup jobs running in this process. RunDatabaseJobAsync registers a live state object
 * and a cancellation source under the job id, runs the database backup through the orchestrator,
 * and removes both entries in finally whatever the outcome. StopJob cancels through that source,
 * UpdateProgress rewrites the registered state, and GetRunningJobs and ActiveJobs read the same
 * dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Runtime
{
    public class BackupRuntime
    {
        private readonly BackupOrchestrator _orchestrator;
        private readonly ConcurrentDictionary<Guid, RuntimeJobState> _runningJobs = new();
        private readonly ConcurrentDictionary<Guid, CancellationTokenSource> _cancellationTokens = new();

        public BackupRuntime(BackupOrchestrator orchestrator)
        {
            _orchestrator = orchestrator;
        }

        public DateTime AgentStartedAt { get; set; }
        public bool IsAgentRunning { get; set; } = false;
        public bool IsResume { get; set; } = false;
        public int ActiveJobs => _runningJobs.Count;

        public bool IsRunning(Guid jobId) => _runningJobs.ContainsKey(jobId);

        public async Task<BackupReport?> RunDatabaseJobAsync(
            Guid jobId,
            string tenantId,
            string tenantIdentifier,
            string deviceId,
            string deviceFriendlyName)
        {
            // Two concurrent calls with the same id can both pass this check; only the first one's
            // TryAdd below registers, and the second fails as here.
            if (_runningJobs.ContainsKey(jobId))
            {
                throw new Exception("Job zaten çalışıyor.");
            }

            var cts = new CancellationTokenSource();

            // The name takes the first 8 characters of the id's default string form; for example,
            // an id starting 3f2a9c1d- gives "Database Job 3f2a9c1d".
            var state = new RuntimeJobState
            {
                JobId = jobId,
                JobName = $"Database Job {jobId.ToString().Substring(0, 8)}",
                CurrentStep = "Starting",
                Progress = 0,
                Status = BackupJobStatus.Running,
                StartedAt = DateTime.UtcNow,
                LastUpdate = DateTime.UtcNow
            };

            if (!_runningJobs.TryAdd(jobId, state))
                throw new Exception("Job zaten çalışıyor.");
            // Registered only after TryAdd succeeds, so a rejected duplicate never replaces the
            // running job's source.
            _cancellationTokens[jobId] = cts;

            try
            {
                state.CurrentStep = "Running";
                var report = await _orchestrator.RunDatabaseBackupAsync(
                    jobId,
                    tenantId,
                    tenantIdentifier,
                    deviceId,
                    deviceFriendlyName,
                    cts.Token);

                state.Progress = 100;
                state.CurrentStep = "Completed";
                state.Status = BackupJobStatus.Completed;

                return report;
            }
            catch (OperationCanceledException)
            {
                // This handler must come before the Exception handler because
                // OperationCanceledException derives from Exception. Both handlers record the
                // outcome and rethrow with throw, which keeps the original stack trace.
                state.CurrentStep = "Stopped by User";
                state.Status = BackupJobStatus.Stopped;
                state.Progress = 0;
                state.LastUpdate = DateTime.UtcNow;
                throw;
            }
            catch (Exception ex)
            {
                state.CurrentStep = "Failed";
                state.Status = BackupJobStatus.Failed;
                state.ErrorMessage = ex.Message;
                state.LastUpdate = DateTime.UtcNow;
                throw;
            }
            finally
            {
                state.LastUpdate = DateTime.UtcNow;

                // Because these removals run in finally, the final Completed, Stopped or Failed
                // state leaves GetRunningJobs as soon as the call ends. The source is disposed
                // only after StopJob can no longer find it.
                _runningJobs.TryRemove(jobId, out _);

                if (_cancellationTokens.TryRemove(jobId, out var removedSource))
                    removedSource.Dispose();
            }
        }

        public void StartJob(Guid jobId, string jobName) 
        {
            var state = new RuntimeJobState
            {
                JobId = jobId,
                JobName = jobName, 
                Progress = 0,
                CurrentStep = "Başlatıldı",
                Status = BackupJobStatus.Running, 
                StartedAt = DateTime.UtcNow, 
                LastUpdate = DateTime.UtcNow
            };

            // The indexer overwrites any existing entry for the id. No cancellation source is
            // registered here, so StopJob does nothing for jobs started this way.
            _runningJobs[jobId] = state; 
        }

        public void StopJob(Guid jobId) 
        {
            // An unknown id is ignored. Cancel only signals the token, and the run is marked
            // Stopped only if an OperationCanceledException reaches RunDatabaseJobAsync.
            if (_cancellationTokens.TryGetValue(jobId, out var cts)) 
            { 
                cts.Cancel(); 
            } 
        }

        public List<RuntimeJobState> GetRunningJobs() 
        { 
            // The list is new, but its items are the same live state objects that later updates
            // keep changing.
            return _runningJobs.Values.ToList(); 
        }

        public void UpdateProgress(Guid jobId, BackupProgressReport report) 
        { 
            // Reports for unregistered ids are dropped. Status is copied as given, so it can leave
            // Running before the run itself returns.
            if (_runningJobs.TryGetValue(jobId, out var state)) 
            { 
                state.Progress = report.Percent; 
                state.CurrentStep = report.Message; 
                state.CurrentItem = report.CurrentItem; 
                state.Status = report.Status; 
                state.LastUpdate = DateTime.UtcNow; 
            } 
        }
    }
}
