/*
 * Prunes old successful backup versions for one job, tenant and device, keeping only the newest
 * maxVersionsToKeep by CreatedAtUtc. It also releases the chunk references held by each removed
 * version. The work runs synchronously, and results are wrapped in completed tasks.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Engine;
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services;

public class RetentionService : IRetentionService
{
    private readonly LocalDbContext _db;
    private readonly ChunkReferenceManager _refs;

    public RetentionService(LocalDbContext db, ChunkReferenceManager refs)
    {
        _db = db;
        _refs = refs;
    }

    public Task<List<BackupVersion>> ApplyRetentionAsync(
        Guid jobId,
        string tenantId,
        string deviceId,
        int maxVersionsToKeep)
    {
        // A zero or negative limit deletes nothing, rather than deleting everything.
        if (maxVersionsToKeep <= 0)
            return Task.FromResult(new List<BackupVersion>());

        // Failed versions are neither counted toward the limit nor deleted.
        var versions = _db.BackupVersions
            .Find(x =>
                x.JobId == jobId &&
                x.TenantId == tenantId &&
                x.DeviceId == deviceId &&
                x.IsSuccessful)
            .OrderByDescending(x => x.CreatedAtUtc)
            .ToList();

        if (versions.Count <= maxVersionsToKeep)
            return Task.FromResult(new List<BackupVersion>());

        // For example, five versions with a limit of 3 deletes the two oldest.
        var toDelete = versions
            .Skip(maxVersionsToKeep)
            .ToList();

        foreach (var version in toDelete)
        {
            // Deletes the database record and releases its chunk references; the removed versions
            // are returned for the caller to act on.
            _db.BackupVersions.Delete(version.Id);
            // Distinct makes a version that lists the same hash in several chunks release it only
            // once; hashes A, A, B give two RemoveReference calls.
            foreach (var hash in version.Chunks.Select(c => c.Hash).Distinct())
                _refs.RemoveReference(hash);
        }

        return Task.FromResult(toDelete);
    }
}
