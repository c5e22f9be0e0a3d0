/*
 * Declares reading backup versions by job, tenant and device or by version id, and deleting one by
 * id; GetVersion may return null.
 */
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Abstractions;

public interface IBackupVersionService
{
    IEnumerable<BackupVersion> GetVersions(Guid jobId, string tenantId, string deviceId);

    BackupVersion? GetVersion(Guid versionId);

    void DeleteVersion(Guid versionId);
}
