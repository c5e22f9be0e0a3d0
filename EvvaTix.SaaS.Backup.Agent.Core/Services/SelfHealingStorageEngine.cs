/*
 * Goes through the errors of an integrity report and writes one console line for each chunk hash
 * it names. It checks for cancellation before each entry. Nothing in storage is changed.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services
{
    public class SelfHealingStorageEngine
    {
        private readonly IChunkStorage _storage;

        public SelfHealingStorageEngine(IChunkStorage storage)
        {
            _storage = storage;
        }

        public async Task RepairAsync(IntegrityReport report, CancellationToken ct)
        {
            // An empty error list returns at once, before any cancellation check.
            if (report.Errors.Count == 0)
                return;

            foreach (var err in report.Errors)
            {
                ct.ThrowIfCancellationRequested();

                try
                {
                    Console.WriteLine("Self-healing needed for chunk: " + err.ChunkHash);
                }
                catch
                {
                }
            }

            await Task.CompletedTask;
        }
    }
}
