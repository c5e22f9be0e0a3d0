/*
 * Lists the database backups that have not been deleted and the enabled database jobs, restores a
 * backup version into a file, and soft-deletes versions. Restore sizes the target file and skips
 * chunks already correct on disk. Up to four chunks at a time are downloaded, checked with
 * SHA-256, written at their offsets and reported as progress.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;
using EvvaTix.SaaS.Backup.Shared.Models;
using System.Security.Cryptography;
using System.Threading;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services
{
    public class StorageExplorerDatabaseService
    {
        private readonly LocalDbContext _db;
        private readonly IChunkStorage _storage;

        public StorageExplorerDatabaseService(
            LocalDbContext db,
            IChunkStorage storage)
        {
            _db = db;
            _storage = storage;
        }

        public IEnumerable<BackupVersion> GetDatabaseBackups()
        {
            // The filter and the newest-first ordering are deferred, so the query runs only when
            // the caller enumerates it.
            return _db.BackupVersions
                .Find(v => !v.IsDeleted && v.BackupType == "database")
                .OrderByDescending(v => v.CreatedAtUtc);
        }

        public IEnumerable<DatabaseJob> GetDatabaseJobs()
        {
            // Jobs are ordered by name in descending order, not by date.
            return _db.DatabaseJobs
                .Find(v => v.IsEnabled)
                .OrderByDescending(v => v.JobName);
        }

        public async Task DownloadDatabaseAsync(
            BackupVersion version,
            string targetFile,
            IProgress<long>? progress = null,
            CancellationToken ct = default)
        {
            // A version without chunks throws before any directory or file is created.
            if (version.Chunks == null || version.Chunks.Count == 0)
                throw new Exception("No chunks");

            Directory.CreateDirectory(Path.GetDirectoryName(targetFile)!);

            // The file's final size is the sum of the chunk sizes. For example, chunks of 4, 4 and
            // 1 MiB give 9 MiB.
            var total = version.Chunks.Sum(c => c.Size);

            long existing = 0;
            // A partly written file resumes: a chunk ending within its current length is skipped
            // when the bytes at its offset already hash to it.
            if (File.Exists(targetFile))
                existing = new FileInfo(targetFile).Length;

            await using var fs = new FileStream(
                targetFile,
                FileMode.OpenOrCreate,
                FileAccess.ReadWrite,
                FileShare.None,
                1024 * 1024,
                FileOptions.RandomAccess | FileOptions.Asynchronous);
            // Sizing the file up front lets chunks be written at their offsets in any order. A
            // longer leftover file is cut down to total.
            fs.SetLength(total);

            // A chunk is downloaded if it reaches past the old length, or if its on-disk check
            // fails; the check runs only for chunks that lie wholly inside the old length. For
            // example, with an old length of 5 MiB and chunks at 0, 4 and 8 MiB, the first is
            // checked on disk, while the other two are downloaded.
            var chunks = version.Chunks
                .OrderBy(c => c.Offset)
                .Where(c => c.Offset + c.Size > existing || !StorageExplorerFileService.IsChunkOnDisk(fs, c))
                .ToList();

            // Progress starts at the bytes of the skipped chunks. In the example above, if the
            // first chunk matches, it starts at 4 MiB of 9.
            long written = total - chunks.Sum(c => c.Size);

            // The semaphore caps the number of chunks being fetched and held in memory at the same
            // time at four.
            var semaphore = new SemaphoreSlim(4);

            // WhenAll waits for every chunk task. If any chunk fails all its attempts, the await
            // throws only after the other tasks have ended.
            await Task.WhenAll(chunks.Select(async chunk =>
            {
                // This wait sits outside the try block, so a wait cancelled before a slot is taken
                // does not release a slot it never held.
                await semaphore.WaitAsync(ct);
                try
                {
                    ct.ThrowIfCancellationRequested();

                    // Each chunk gets three attempts. The inner catch wraps any failure, including
                    // a hash mismatch, as a missing chunk. The outer catch counts the attempt
                    // down, waits 300 ms, and rethrows that wrapped exception after the third
                    // failure.
                    int retry = 3;

                    while (retry > 0)
                    {
                        try
                        {
                            try
                            {
                                // The whole chunk is read into memory and verified before anything
                                // is written, so bytes that fail verification never reach the
                                // file.
                                await using var remote = await _storage.DownloadChunkAsync(version.TenantId, version.TenantIdentifier, version.DeviceId, version.DeviceFriendlyName, "database", chunk.Hash);

                                using var ms = new MemoryStream();

                                await remote.CopyToAsync(ms, 1024 * 1024, ct);

                                var data = ms.ToArray();

                                using var sha = SHA256.Create();
                                // Both hashes are compared in lower case, so the stored hash may
                                // use either case.
                                var hash = Convert.ToHexString(sha.ComputeHash(data)).ToLower();

                                if (hash != chunk.Hash.ToLower())
                                    throw new Exception("Chunk hash mismatch");

                                // The lock keeps each seek and write together, because the
                                // parallel tasks share one stream position.
                                lock (fs)
                                {
                                    fs.Seek(chunk.Offset, SeekOrigin.Begin);
                                    fs.Write(data, 0, data.Length);
                                }

                                // The progress count starts at the skipped chunks' size and
                                // grows atomically as parallel chunks finish.
                                Interlocked.Add(ref written, data.Length);
                                progress?.Report(written);

                                break;
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("Missing chunk: " + chunk.Hash, ex);
                            }
                        }
                        catch
                        {
                            retry--;
                            if (retry == 0)
                                throw;

                            // A cancelled token makes this delay throw, which ends the retries for
                            // the chunk.
                            await Task.Delay(300, ct);
                        }
                    }
                }
                finally
                {
                    semaphore.Release();
                }
            }));
        }

        public async Task DeleteDatabaseBackupAsync(BackupVersion version)
        {
            // The version is read again by Id, so the stored record is changed rather than the
            // caller's copy; an unknown Id does nothing.
            var v = _db.BackupVersions.FindById(version.Id);

            if (v == null)
                return;

            // This is a soft delete. The record stays, but IsDeleted hides it from
            // GetDatabaseBackups, and no chunks are removed here.
            v.IsDeleted = true;
            v.DeletedAtUtc = DateTime.UtcNow;

            _db.BackupVersions.Update(v);
        }
    }
}
