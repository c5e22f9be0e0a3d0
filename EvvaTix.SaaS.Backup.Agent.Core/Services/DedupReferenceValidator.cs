/*
 * Rebuilds chunk reference counts from scratch. It first counts every chunk hash occurrence across
 * backup versions not flagged deleted. It then writes that count into each stored chunk reference
 * whose value differs. All counting finishes before any reference is updated, so every count comes
 * from a single pass over the versions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services
{
    public class DedupReferenceValidator
    {
        private readonly LocalDbContext _db;

        public DedupReferenceValidator(LocalDbContext db)
        {
            _db = db;
        }

        public async Task ValidateAsync(CancellationToken ct)
        {
            // Soft-deleted versions are skipped here, so their chunks stop counting toward
            // references.
            var versions = _db.BackupVersions.Find(x => !x.IsDeleted).ToList();
            // Maps each chunk hash to its number of occurrences; a hash listed in two versions and
            // once in a file of a third version ends at 3.
            var observed = new Dictionary<string, int>();

            foreach (var version in versions)
            {
                ct.ThrowIfCancellationRequested();

                if (version.Chunks != null)
                {
                    foreach (var item in version.Chunks)
                    {
                        if (!observed.ContainsKey(item.Hash))
                        {
                            observed[item.Hash] = 0;
                        }

                        observed[item.Hash]++;
                    }
                }

                // File-level chunks go into the same map as version-level chunks, so a hash listed
                // in both of one version's lists counts twice.
                if (version.Files != null)
                {
                    foreach (var file in version.Files)
                    {
                        foreach (var chunk in file.Chunks)
                        {
                            if (!observed.ContainsKey(chunk.Hash))
                            {
                                observed[chunk.Hash] = 0;
                            }

                            observed[chunk.Hash]++;
                        }
                    }
                }
            }

            // Only existing references are visited; a hash seen in versions but without a stored
            // reference gets no new record.
            var references = _db.ChunkReferences.FindAll().ToList();
            foreach (var reference in references)
            {
                ct.ThrowIfCancellationRequested();

                var recalculated = 0;
                // A reference whose hash appears in no live version keeps the default of 0.
                if (observed.TryGetValue(reference.Hash, out var value))
                {
                    recalculated = value;
                }

                recalculated = Math.Max(0, recalculated);

                // Only changed counts are written back; matching references are left untouched.
                if (reference.ReferenceCount != recalculated)
                {
                    reference.ReferenceCount = recalculated;
                    _db.ChunkReferences.Update(reference);
                }
            }

            // All the work above runs synchronously, so the returned task is already complete.
            await Task.CompletedTask;
        }
    }
}
