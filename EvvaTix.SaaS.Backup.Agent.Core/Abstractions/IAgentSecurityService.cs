/*
 * Declares one cancellable, asynchronous check of the device's status.
 */
namespace EvvaTix.SaaS.Backup.Agent.Core.Abstractions;

public interface IAgentSecurityService
{
    Task CheckDeviceStatusAsync(CancellationToken ct);
}
