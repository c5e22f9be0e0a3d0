/*
 * Re-runs a job only when its recorded state is Failed, which includes jobs cancelled through the
 * coordinator. The job is handed back to JobExecutionCoordinator with the job type stored in that
 * state.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Shared.Enums;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services;

public class JobRetryService
{
    private readonly JobExecutionCoordinator _coordinator;
    private readonly JobStateQueryService _query;

    public JobRetryService(
        JobExecutionCoordinator coordinator,
        JobStateQueryService query)
    {
        _coordinator = coordinator;
        _query = query;
    }

    public async Task RetryAsync(Guid jobId, CancellationToken ct = default)
    {
        var state = _query.Get(jobId);

        if (state == null)
            throw new Exception("Job bulunamadı");

        if (state.Status != BackupJobStatus.Failed)
            throw new Exception("Sadece failed job retry edilebilir");

        // If the job is already running, the coordinator logs a warning and returns without
        // starting it again.
        await _coordinator.ExecuteAsync(jobId, state.JobType, ct);
    }
}
