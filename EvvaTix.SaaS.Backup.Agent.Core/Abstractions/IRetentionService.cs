using EvvaTix.SaaS.Backup.Shared.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvvaTix.SaaS.Backup.Agent.Core.Abstractions;

/// <summary>
/// Keeps at most maxVersionsToKeep versions of a job for the given tenant and device. For example,
/// with 12 versions and a limit of 10, the list returned would hold the two pruned versions.
/// </summary>
public interface IRetentionService
{
    /// <summary>
    /// Applies version retention for a backup job.
    /// </summary>
    /// <param name="jobId">Backup job ID</param>
    /// <param name="tenantId">Tenant identifier from config</param>
    /// <param name="deviceId">Device identifier for device-specific retention</param>
    /// <param name="maxVersionsToKeep">Max versions to keep (retention config)</param>
    Task<List<BackupVersion>> ApplyRetentionAsync(Guid jobId,
        string tenantId,
        string deviceId,
        int maxVersionsToKeep);
}
