/*
 * Compares a backup's file list with a target folder to plan a restore. Each backup entry is
 * classified by whether the target file exists and has the same length. Files on disk with no
 * backup entry are then counted as deleted. Both passes run in parallel and feed shared counters
 * and a concurrent bag, which become the result.
 */
using EvvaTix.SaaS.Backup.Shared.Dtos;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Linq;

public class DiffEngine
{
    public DiffResult Calculate(
        IEnumerable<FileEntry> backupFiles,
        string targetRoot
    )
    {
        DiffResult result = new();

        // Lookup is case-insensitive, so two backup entries whose paths differ only by case make
        // ToDictionary throw.
        Dictionary<string, FileEntry> backupMap =
            backupFiles.ToDictionary(
                x => x.RelativePath,
                x => x,
                StringComparer.OrdinalIgnoreCase
            );

        ConcurrentBag<DiffFileDetail> details = new();
        int newCount = 0;
        int modifiedCount = 0;
        int unchangedCount = 0;
        int deletedCount = 0;
        int conflictCount = 0;
        long restoreSize = 0;

        // Leaves one core free but never drops below one worker: 8 processors give 7 workers, and
        // 1 processor gives 1.
        int degree = Math.Max(1, Environment.ProcessorCount - 1);

        // Loop bodies run concurrently, so every counter is updated through Interlocked, and the
        // order of Details is not fixed.
        Parallel.ForEach(backupFiles, new ParallelOptions { MaxDegreeOfParallelism = degree }, file =>
        {
            string fullPath = Path.Combine(targetRoot, file.RelativePath);

            if (!File.Exists(fullPath))
            {
                Interlocked.Increment(ref newCount);
                Interlocked.Add(ref restoreSize, file.Size);

                details.Add(new DiffFileDetail
                {
                    Path = file.RelativePath,
                    ChangeType = DiffType.New,
                    BackupSize = file.Size
                });
            }
            else
            {
                FileInfo info = new(fullPath);
                // Only the length is compared, so a same-size file with different content or time
                // counts as unchanged. A size mismatch counts as both modified and a conflict, and
                // its backup size is added to the restore estimate.
                if (info.Length != file.Size)
                {
                    Interlocked.Increment(ref modifiedCount);
                    Interlocked.Add(ref restoreSize, file.Size);
                    Interlocked.Increment(ref conflictCount);

                    details.Add(new DiffFileDetail
                    {
                        Path = file.RelativePath,
                        ChangeType = DiffType.Modified,
                        BackupSize = file.Size,
                        TargetSize = info.Length,
                        TargetModified = info.LastWriteTimeUtc
                    });
                }
                else
                {
                    Interlocked.Increment(ref unchangedCount);
                }
            }
        });

        // When the target folder is missing, the first pass has already marked every entry as new,
        // and this pass is skipped.
        if (Directory.Exists(targetRoot))
        {
            Parallel.ForEach(Directory.GetFiles(targetRoot, "*", SearchOption.AllDirectories), new ParallelOptions { MaxDegreeOfParallelism = degree }, file =>
            {
                string rel = Path.GetRelativePath(targetRoot, file);
                if (!backupMap.ContainsKey(rel))
                {
                    Interlocked.Increment(ref deletedCount);
                    FileInfo info = new(file);
                    details.Add(new DiffFileDetail
                    {
                        Path = rel,
                        ChangeType = DiffType.Deleted,
                        TargetSize = info.Length,
                        TargetModified = info.LastWriteTimeUtc
                    });
                }
            });
        }

        result.New = newCount;
        result.Modified = modifiedCount;
        result.Unchanged = unchangedCount;
        result.Deleted = deletedCount;
        result.Conflicts = conflictCount;
        result.Details = details.ToList();
        result.EstimatedRestoreSize = restoreSize;

        return result;
    }
}
