/*
 * Builds an incremental version that holds only the files of current that are new or changed since
 * previous, compared by relative path, size and last write time.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Shared.Models;
using System.Linq;

namespace EvvaTix.SaaS.Backup.Agent.Core.Engine
{
    public class FileSnapshotEngine
    {
        private readonly IFileVersionRepository _repo;

        public FileSnapshotEngine(IFileVersionRepository repo)
        {
            _repo = repo;
        }

        public BackupVersion CreateIncremental(BackupVersion previous, BackupVersion current)
        {
            // Only Id, RootPath and creation time are set; files present in previous but missing
            // from current are not recorded.
            var incremental = new BackupVersion
            {
                Id = Guid.NewGuid(),
                RootPath = current.RootPath,
                CreatedAtUtc = DateTime.UtcNow
            };

            foreach (var file in current.Files)
            {
                var prev = previous.Files
                    .FirstOrDefault(f => f.RelativePath == file.RelativePath);

                if (prev == null ||
                    prev.Size != file.Size ||
                    prev.LastWriteTimeUtc != file.LastWriteTimeUtc)
                {
                    incremental.Files.Add(file);
                }
            }

            return incremental;
        }
    }
}
