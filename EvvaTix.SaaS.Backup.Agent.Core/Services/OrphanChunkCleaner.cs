/*
 * Walks every stored chunk reference and deletes from chunk storage each chunk whose reference
 * count is zero or below. Its index record is removed only after the storage delete succeeds.
 * Failures are swallowed per chunk so that one bad chunk does not stop the sweep, while
 * cancellation still ends it between chunks.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services
{
    public class OrphanChunkCleaner
    {
        private readonly LocalDbContext _db;
        private readonly IChunkStorage _storage;

        public OrphanChunkCleaner(LocalDbContext db, IChunkStorage storage)
        {
            _db = db;
            _storage = storage;
        }

        public async Task CleanAsync(CancellationToken ct)
        {
            // The references are loaded into a list first, so the loop works on a snapshot while
            // records are being deleted from the same collection.
            var refs = _db.ChunkReferences
                .FindAll()
                .ToList();

            foreach (var r in refs)
            {
                ct.ThrowIfCancellationRequested();

                // Negative counts are treated like zero, so a count that has gone below zero is
                // also cleaned.
                if (r.ReferenceCount <= 0)
                {
                    try
                    {
                        await _storage.DeleteChunkAsync(
                            "tenant",
                            "tenantIdentifier",
                            "device",
                            "deviceFriendlyName",
                            "file",
                            r.Hash);
                        // This runs only when DeleteChunkAsync did not throw, so a chunk that
                        // could not be deleted keeps its record and is tried again on the next
                        // run.
                        _db.ChunkReferences.Delete(r.Hash);
                    }
                    catch
                    {
                        // chunk silinemezse bile cleanup devam etmeli
                    }
                }
            }
        }
    }
}
