using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using System.Linq;

namespace EvvaTix.SaaS.Backup.Agent.Core.Engine
{
    public class FileRetentionEngine
    {
        private readonly IFileVersionRepository _repo;
        private readonly ChunkReferenceManager _refs;

        public FileRetentionEngine(IFileVersionRepository repo, ChunkReferenceManager refs)
        {
            _repo = repo;
            _refs = refs;
        }

        /// <summary>
        /// Both rules run over one list of the job's versions read at the start, so a version is
        /// kept only if it passes every rule that is set. A removed version releases its files'
        /// chunk references once, even when it breaks both rules.
        /// </summary>
        public void ApplyPolicy(Guid jobId, Shared.Models.RetentionPolicy policy)
        {
            // 1. Sadece aktif (silinmemiş) versiyonları getir
            var versions = _repo.GetAll()
                .Where(v => v.JobId == jobId && !v.IsDeleted)
                .OrderByDescending(v => v.CreatedAtUtc)
                .ToList();

            // --- Kural 1: Son N Versiyon (Count Limit) ---
            if (policy.KeepLastN.HasValue)
            {
                // Versions are sorted newest first, so this keeps the newest N. With N = 5 and 8
                // versions, the 3 oldest are deleted; N = 0 deletes all.
                var toDelete = versions.Skip(policy.KeepLastN.Value).ToList();

                foreach (var v in toDelete)
                {
                    Remove(v);
                }
            }

            // --- Kural 2: Gün Bazlı (Time Limit) ---
            // Belirtilen günden eski olan versiyonları siler.
            if (policy.KeepDays.HasValue)
            {
                // With KeepDays = 30, versions created more than 30 days before now are deleted.
                var threshold = DateTime.UtcNow.AddDays(-policy.KeepDays.Value);

                // Sadece tarihi aşmış olanları sil
                var oldVersions = versions.Where(v => v.CreatedAtUtc < threshold).ToList();

                foreach (var v in oldVersions)
                {
                    Remove(v);
                }
            }

            void Remove(Shared.Models.BackupVersion v)
            {
                if (v.IsDeleted) return;
                v.IsDeleted = true;
                _repo.SoftDelete(v.Id);
                foreach (var file in v.Files)
                    foreach (var hash in file.Chunks.Select(c => c.Hash).Distinct())
                        _refs.RemoveReference(hash);
            }
        }
    }
}
