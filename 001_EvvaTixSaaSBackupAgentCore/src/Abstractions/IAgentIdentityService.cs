using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Abstractions;

public interface IAgentIdentityService
{
    AppSettings GetSettings();
    (string DeviceId, string FriendlyName) GetRuntimeIdentity();
    /// <summary>
    /// Returns a success flag, a message and the tenant id issued on registration.
    /// </summary>
    Task<(bool Success, string Message, string? TenantId)> RegisterAsync(
        AppSettings settings,
        CancellationToken token);
    /// <summary>
    /// Returns the settings for a device that is registered, registering it first where needed.
    /// </summary>
    Task<AppSettings> EnsureRegisteredAsync(CancellationToken token);
}
