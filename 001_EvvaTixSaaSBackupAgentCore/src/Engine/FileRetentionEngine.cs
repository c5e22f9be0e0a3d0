using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using System.Linq;

namespace EvvaTix.SaaS.Backup.Agent.Core.Engine
{
    public class FileRetentionEngine
    {
        private readonly IFileVersionRepository _repo;

        public FileRetentionEngine(IFileVersionRepository repo)
        {
            _repo = repo;
        }

        /// <summary>
        /// Both rules run over one list read at the start, so a version is kept only if it passes
        /// every rule that is set. A version that breaks both rules gets SoftDelete twice.
        /// </summary>
        public void ApplyPolicy(Shared.Models.RetentionPolicy policy)
        {
            // 1. Sadece aktif (silinmemiş) versiyonları getir
            var versions = _repo.GetAll()
                .Where(v => !v.IsDeleted)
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
                    _repo.SoftDelete(v.Id);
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
                    _repo.SoftDelete(v.Id);
                }
            }
        }
    }
}
