/*
 * Declares a cancellable cloud sync that a caller can force, returning an AgentSyncResult.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Abstractions;

public interface IAgentDbSyncService
{
    Task<AgentSyncResult> SyncToCloudAsync(bool force = false, CancellationToken ct = default);
}
