/*
 * Declares chunk cleanup scoped by tenant, device and backup type; RunAsync also receives the
 * deleted versions, while CleanupAsync takes only the scope.
 */
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Abstractions;

public interface IChunkGarbageCollector
{
    Task RunAsync(List<BackupVersion> deletedVersions, string tenantId, string tenantIdentifier, string deviceId, string deviceFriendlyName, string backupType);

    Task CleanupAsync(string tenantId, string tenantIdentifier, string deviceId, string deviceFriendlyName, string backupType);
}
