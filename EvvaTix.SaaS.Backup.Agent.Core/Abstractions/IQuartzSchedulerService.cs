/*
 * Contract for a job scheduler's lifecycle: start, load jobs from the database, refresh and shut
 * down, plus pausing, resuming, marking jobs suspended, and reporting paused and started state.
 */
using System.Threading;
using System.Threading.Tasks;

namespace EvvaTix.SaaS.Backup.Agent.Core.Abstractions;

public interface IQuartzSchedulerService
{
    Task StartAsync(CancellationToken token);
    Task LoadJobsFromDatabaseAsync(CancellationToken token);
    Task RefreshAsync(CancellationToken token);
    Task ShutdownAsync(CancellationToken token);

    // ⭐ Thread Worker Durdurma/Devam Ettirme
    bool IsPaused { get; }
    Task PauseAllAsync();
    Task ResumeAllAsync();
    Task MarkJobsAsSuspendedAsync();
    
    // ⭐ Başlatma durumu kontrolü
    bool IsStarted { get; }
}
