/*
 * Deletes chunks from storage once the reference manager reports them as orphaned. CleanupAsync
 * asks ChunkReferenceManager for orphan hashes and deletes each one through IChunkStorage under
 * the given tenant, device and backup type. RunAsync is the entry point after a version is
 * deleted, and all it does is trigger that sweep.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Engine;
using EvvaTix.SaaS.Backup.Shared.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services;

public class ChunkGarbageCollector : IChunkGarbageCollector
{
    private readonly ChunkReferenceManager _refs;
    private readonly IChunkStorage _storage;

    public ChunkGarbageCollector(ChunkReferenceManager refs, IChunkStorage storage)
    {
        _refs = refs;
        _storage = storage;
    }

    public async Task CleanupAsync(string tenantId, string tenantIdentifier, string deviceId, string deviceFriendlyName, string backupType)
    {
        var orphanChunks = _refs.GetOrphanChunks();

        // A null or empty result means there is nothing to delete.
        if (orphanChunks == null || !orphanChunks.Any())
            return;

        foreach (var hash in orphanChunks)
        {
            try
            {
                // A failed delete is swallowed for that chunk, so the remaining hashes are still
                // attempted.
                await _storage.DeleteChunkAsync(tenantId, tenantIdentifier, deviceId, deviceFriendlyName, backupType, hash);
            }
            catch
            {
                // Bulut geçici erişilemezse veya silinemezse GC işlemini patlatmayalım, geçelim.
            }
        }
    }

    public async Task RunAsync(List<BackupVersion> deletedVersions, string tenantId, string tenantIdentifier, string deviceId, string deviceFriendlyName, string backupType)
    {
        // Only the count of deletedVersions is read, and a null or empty list skips the sweep.
        if (deletedVersions == null || deletedVersions.Count == 0)
            return;

        await CleanupAsync(tenantId, tenantIdentifier, deviceId, deviceFriendlyName, backupType);
    }
}
