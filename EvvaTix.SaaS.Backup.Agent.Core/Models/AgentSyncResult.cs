namespace EvvaTix.SaaS.Backup.Agent.Core.Models;

/// <summary>
/// Encapsulates the outcome of a remote synchronization attempt.
/// </summary>
public record AgentSyncResult(
    bool IsSuccess,
    string Message,
    string? Hash = null
);
