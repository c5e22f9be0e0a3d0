/*
 * Thread-safe producer/consumer queue of WorkerJob items. Each Enqueue releases the semaphore
 * once, and each DequeueAsync waits for one release before taking a job. This keeps the semaphore
 * count equal to the number of queued jobs, so consumers wait asynchronously while the queue is
 * empty. Cancelling ct throws and removes no job.
 */
using EvvaTix.SaaS.Backup.Shared.Models;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
namespace EvvaTix.SaaS.Backup.Agent.UI.Services;
public class JobQueueService
{
    private readonly ConcurrentQueue<WorkerJob> _queue = new();
    private readonly SemaphoreSlim _signal = new SemaphoreSlim(0);

    public void Enqueue(WorkerJob job)
    {
        _queue.Enqueue(job);
        _signal.Release();
    }

    public async Task<WorkerJob> DequeueAsync(CancellationToken ct)
    {
        await _signal.WaitAsync(ct);
        _queue.TryDequeue(out var job);
        return job;
    }
}
