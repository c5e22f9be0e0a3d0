/*
 * Contract that reports asynchronously whether the worker is currently running.
 */
using System.Threading.Tasks;

namespace EvvaTix.SaaS.Backup.Agent.Core.Abstractions;

public interface IWorkerControlService
{
    Task<bool> IsRunningAsync();
}
