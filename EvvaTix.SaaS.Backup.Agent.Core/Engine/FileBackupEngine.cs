/*
 * Backs up every file under a root path by handing each one to the transfer engine in parallel and
 * collecting the returned chunk lists into a BackupVersion. The version takes the Id, creation
 * time and file list of a version passed in, so a resumed run adds to it. Chunking and compression
 * are decided per file before its transfer, progress is reported as a share of total bytes, and
 * any failed file ends the run with an exception. ShouldCompress supplies the compression
 * decision.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Models;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;
using System.Collections.Concurrent;

namespace EvvaTix.SaaS.Backup.Agent.Core.Engine
{
    public class FileBackupEngine
    {
        private readonly IFileSystemProvider _provider;
        private readonly ITransferEngine _transferEngine;

        public FileBackupEngine(IFileSystemProvider provider, ITransferEngine transferEngine)
        {
            _provider = provider;
            _transferEngine = transferEngine;
        }

        /// <summary>
        /// The returned version always has Kind Full and BackupType "file"; the backupType argument
        /// is passed only to TransferAsync.
        /// </summary>
        public async Task<BackupVersion> BackupAsync(
            string rootPath,
            BackupJobContext context,
            string tenantId,
            string tenantIdentifier,
            string deviceId,
            string deviceFriendlyName,
            string backupType,
            IProgress<BackupProgressReport> progress = null,
            BackupVersion existingVersion = null)
        {
            // Eğer existingVersion varsa onunla devam et (ID dahil), yoksa yeni oluştur
            var version = new BackupVersion
            {
                Id = existingVersion?.Id ?? Guid.NewGuid(), // Başlangıçta ID'yi at
                JobId = context.JobId,
                BackupSetId = context.BackupSetId,
                JobLabel = context.JobLabel,
                RootPath = rootPath,
                CreatedAtUtc = existingVersion?.CreatedAtUtc ?? DateTime.UtcNow,
                Kind = BackupKind.Full,
                TenantId = tenantId,
                TenantIdentifier = tenantIdentifier,
                DeviceId = deviceId,
                DeviceFriendlyName = deviceFriendlyName,
                UseCompression = context.UseCompression,
                UseEncryption = context.EncryptBeforeTransfer,
                BackupType = "file",
                Files = existingVersion?.Files ?? new List<FileEntry>()
            };
            // İptal kontrolü
            context.CancellationToken.ThrowIfCancellationRequested();

            // The listing is read into a list once, so the total size and the parallel loop work
            // on the same set of files, and files created later in the run are not picked up.
            var files = _provider.EnumerateFiles(rootPath, context.CancellationToken).ToList();

            // --- 1. TOPLAM BOYUT HESAPLA ---
            long totalBytes = files.Sum(x => x.Length);
            // All workers share this counter and change it only through Interlocked.Add, so no
            // completed file is lost when two finish at the same time.
            long processedBytes = 0;

            // ConcurrentBag takes adds from parallel workers without a lock; its order does not
            // follow the file order.
            var results = new ConcurrentBag<FileEntry>();

            // At most MaxParallelUploads files are in transfer at once; when a worker throws or
            // the token is cancelled, no further files start and the failure surfaces from this
            // await.
            await Parallel.ForEachAsync(
                files,
                new ParallelOptions
                {
                    MaxDegreeOfParallelism = context.MaxParallelUploads,
                    CancellationToken = context.CancellationToken
                },
                async (file, token) =>
                {
                    token.ThrowIfCancellationRequested();
                    // Each worker writes its chunking and compression choices onto the object
                    // context.Clone returns, not onto context, which every worker reads.
                    try
                    {
                        // --- SEÇİM MANTIĞI BURADA ---
                        var jobCtxCopy = context.Clone();

                        // Chunking Eşiği Kontrolü
                        long chunkLimitBytes = context.ChunkThreshold * 1024 * 1024;
                        // ChunkThreshold is in megabytes. With 50, files of 52,428,800 bytes or more are chunked.
                        jobCtxCopy.IsChunkingEnabled = context.IsChunkingEnabled && file.Length >= chunkLimitBytes;
                        // Computed even when chunking is off; a 0-byte file gives 0, and any
                        // non-empty file gives at least 1.
                        jobCtxCopy.EstimatedChunkCount = (int)Math.Ceiling((double)file.Length / Chunker.ChunkSize);
            
                        // Akıllı Sıkıştırma Kontrolü
                        if (!ShouldCompress(file.AbsolutePath))
                        {
                            // This check can only turn compression off: a file whose extension
                            // passes ShouldCompress keeps the job's setting.
                            jobCtxCopy.UseCompression = false;
                        }

                        // FileShare.ReadWrite lets the file be opened while another program has it
                        // open for writing; the stream is disposed when this worker finishes,
                        // after the transfer.
                        await using var stream = new FileStream(
                            file.AbsolutePath,
                            FileMode.Open,
                            FileAccess.Read,
                            FileShare.ReadWrite,
                            bufferSize: 262144,
                            FileOptions.Asynchronous
                        );

                        // The chunks returned here are the only record kept of where the file's
                        // data went; they become the FileEntry below.
                        var result = await _transferEngine.TransferAsync(
                            stream,
                            jobCtxCopy,
                            tenantId,
                            tenantIdentifier,
                            deviceId,
                            deviceFriendlyName,
                            backupType);

                        // A failed transfer is logged and fails the run through the catch below,
                        // so no version is returned without the file.
                        if (!result.IsSuccess)
                        {
                            Console.WriteLine("TRANSFER ERROR: " + file.AbsolutePath);
                            Console.WriteLine(result.ErrorMessage);
                            throw new Exception(result.ErrorMessage);
                        }

                        // Success hesaplanan chunk bilgileriyle meta veriyi ekleme
                        results.Add(new FileEntry
                        {
                            RelativePath = file.RelativePath,
                            Size = file.Length,
                            LastWriteTimeUtc = file.LastWriteTimeUtc,
                            Chunks = result.Chunks   // ← BURASI KRİTİK
                        });

                        // --- PROGRESS RAPORLAMA ---
                        long currentTotal = Interlocked.Add(ref processedBytes, file.Length);
                        if (progress != null)
                        {
                            // Example: with files of 100, 200 and 700 bytes, finishing the 700-
                            // and 100-byte files first reports 80%; a set of empty files reports
                            // 100 because totalBytes is 0.
                            double percentage = totalBytes > 0 ? ((double)currentTotal / totalBytes) * 100 : 100;
                            // Reports come in completion order and may be raised from several
                            // threads at once.
                            progress.Report(new BackupProgressReport(Math.Min(percentage, 100), file.RelativePath, BackupJobStatus.Running));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception, including a cancellation raised inside the transfer, is
                        // logged with the file path before it is rethrown.
                        Console.WriteLine("BACKUP ERROR: " + file.AbsolutePath);
                        Console.WriteLine(ex.ToString());
                        throw;
                    }
                });

            // Birleştirme Mantığı (Mevcut dosyalara ekle)
            if (version.Files == null || version.Files.Count == 0)
            {
                // With no earlier files, the collected results become the file list as they are.
                version.Files = results.ToList();
            }
            else
            {
                // Yeni gelenleri listeye ekle veya güncelle (Snapshot page'de gösterim için)
                var existingFiles = version.Files;
                // Matching is by RelativePath with a linear search, so the merge costs about files
                // × results comparisons; an entry is changed only when its size or write time
                // differs, and entries not seen in this run stay in the list.
                foreach (var newFile in results)
                {
                    var existing = existingFiles.FirstOrDefault(x => x.RelativePath == newFile.RelativePath);
                    if (existing != null)
                    {
                        if (existing.LastWriteTimeUtc != newFile.LastWriteTimeUtc || existing.Size != newFile.Size)
                        {
                            existing.Size = newFile.Size;
                            existing.LastWriteTimeUtc = newFile.LastWriteTimeUtc;
                            existing.Chunks = newFile.Chunks;
                        }
                    }
                    else
                    {
                        existingFiles.Add(newFile);
                    }
                }
            }

            return version;
        }
        /// <summary>
        /// Decides by lowercase extension only: "Photo.JPG" gives ".jpg" and is not compressed,
        /// while a file with no extension gives "" and is compressed.
        /// </summary>
        private bool ShouldCompress(string path)
        {
            var extension = Path.GetExtension(path).ToLowerInvariant();

            // Zaten sıkıştırılmış olan veya sıkıştırmaktan fayda sağlamayan uzantılar
            var compressedExtensions = new[] { ".zip", ".rar", ".7z", ".gz", ".jpg", ".png", ".mp4", ".pdf" };

            return !compressedExtensions.Contains(extension);
        }
    }
}
