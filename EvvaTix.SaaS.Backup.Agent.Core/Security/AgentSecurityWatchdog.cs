/*
 * Asks the security service for the device status every two minutes until the token is cancelled;
 * a cancellation during the wait, or an exception from the check, ends the loop by throwing out of
 * RunAsync.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;

namespace EvvaTix.SaaS.Backup.Agent.Core.Security;

public class AgentSecurityWatchdog
{
    private readonly IAgentSecurityService _securityService;

    public AgentSecurityWatchdog(
        IAgentSecurityService securityService)
    {
        _securityService = securityService;
    }

    public async Task RunAsync(
        CancellationToken ct)
    {
        while (
            !ct.IsCancellationRequested)
        {
            await _securityService
                .CheckDeviceStatusAsync(ct);

            await Task.Delay(
                TimeSpan.FromMinutes(2),
                ct);
        }
    }
}
