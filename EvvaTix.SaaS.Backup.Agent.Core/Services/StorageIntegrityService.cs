/*
 * Checks that the chunks referenced by non-deleted backup versions exist in chunk storage, and
 * counts versions, chunks and missing chunks in an IntegrityReport. Each chunk is looked up on its
 * own under its version's backup type. Each missing chunk adds an error that names its version and
 * hash. Cancellation is checked before each version and each chunk, and it throws rather than
 * returning a partial report.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services;

public class StorageIntegrityService
{
    private readonly LocalDbContext _db;
    private readonly IChunkStorage _storage;

    public StorageIntegrityService(
        LocalDbContext db,
        IChunkStorage storage)
    {
        _db = db;
        _storage = storage;
    }

    public async Task<IntegrityReport> RunAsync(
        string tenantId,
        string tenantIdentifier,
        string deviceId,
        string deviceFriendlyName,
        CancellationToken ct = default)
    {      
        var report = new IntegrityReport();

        var versions =
            _db.BackupVersions
               .FindAll()
               .Where(x => !x.IsDeleted)
               .ToList();

        foreach (var version in versions)
        {
            ct.ThrowIfCancellationRequested();

            report.TotalVersions++;

            // A version's own chunks and its files' chunks go into one list, so a hash shared by
            // several files is checked and counted once for each file.
            var chunks =
                new List<ChunkDescriptor>();

            if (version.Chunks != null)
                chunks.AddRange(version.Chunks);

            if (version.Files != null)
            {
                chunks.AddRange(
                    version.Files.SelectMany(x => x.Chunks));
            }

            foreach (var chunk in chunks)
            {
                ct.ThrowIfCancellationRequested();

                // TotalChunks counts references, not distinct hashes: two versions that name the
                // same chunk add 2.
                report.TotalChunks++;

                var exists =
                    await _storage.ChunkExistsAsync(
                        tenantId,
                        tenantIdentifier,
                        deviceId,
                        deviceFriendlyName,
                        version.BackupType,
                        chunk.Hash);

                if (!exists)
                {
                    report.MissingChunks++;

                    report.Errors.Add(new()
                    {
                        BackupVersionId = version.Id,
                        ChunkHash = chunk.Hash,
                        Message =
                            "Chunk cloud storage'da bulunamadı"
                    });
                }
            }
        }

        return report;
    }
}
