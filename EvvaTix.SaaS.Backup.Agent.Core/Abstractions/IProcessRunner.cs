/*
 * Contract to run a program with arguments under a timeout and cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace EvvaTix.SaaS.Backup.Agent.Core.Abstractions;

public interface IProcessRunner
{
    Task RunAsync(string fileName, string arguments, TimeSpan timeout, CancellationToken token);
}
