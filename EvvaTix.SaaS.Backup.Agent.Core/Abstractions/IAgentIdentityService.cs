using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Abstractions;

public interface IAgentIdentityService
{
    AppSettings GetSettings();
    (string? TenantId, string? DeviceId) GetRuntimeIdentity();
    /// <summary>
    /// Returns a success flag, the agent token issued on registration and an error message.
    /// </summary>
    Task<(bool Success, string Token, string ErrorMessage)> RegisterAsync(
        AppSettings settings,
        CancellationToken token = default);
    /// <summary>
    /// Returns the settings for a device that is registered, registering it first where needed.
    /// </summary>
    Task<AppSettings> EnsureRegisteredAsync(CancellationToken token);
}
