/*
 * Runs a database backup job. The job's backup source writes dump files into a working directory,
 * the dumps are scanned for ransomware, and each dump is streamed through the transfer engine
 * while its outcome is gathered into a result summary. ExecuteAsync also stores one backup version
 * per uploaded file, applies retention, collects unreferenced chunks, writes job history and
 * updates the job document. ExecuteSequentialAsync scans and uploads in plain loops and only
 * reports progress. Both methods delete the dump files in their finally block on every exit path.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;
using EvvaTix.SaaS.Backup.Agent.Core.Security;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Shared.Dtos;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Engine.Managers
{
    /// <summary>
    /// The fields are only injected services, so all state of a run lives in locals and in the
    /// context built by each call.
    /// </summary>
    public class BackupDatabaseManager : IBackupDatabaseManager
    {
        /// <summary>
        /// Supplies the job document and global settings, and receives the job document back from
        /// UpdateJobStatus.
        /// </summary>
        private readonly DatabaseService _dbService;
        private readonly IBackupSourceFactory _backupSourceFactory;
        /// <summary>
        /// ExecuteAsync upserts one BackupVersion here right after each successful upload.
        /// </summary>
        private readonly LocalDbContext _localDb;
        private readonly ITransferEngine _transferEngine;
        private readonly IRetentionService _retentionService;
        private readonly IChunkGarbageCollector _chunkGarbageCollector;
        private readonly JobHistoryService _jobHistoryService;
        /// <summary>
        /// Used by both run methods to analyse each dump that is at least the configured minimum
        /// size.
        /// </summary>
        private readonly IRansomwareEarlyDetectionEngine _detectionEngine;
        /// <summary>
        /// Consulted only by RunEarlyDetectionAsync, and only when a scan found a dangerous or
        /// warning-level file.
        /// </summary>
        private readonly IUserDecisionService _userDecisionService;

        public BackupDatabaseManager(
            DatabaseService dbService,
            IBackupSourceFactory backupSourceFactory,
            LocalDbContext localDb,
            ITransferEngine transferEngine,
            IRetentionService retentionService,
            IChunkGarbageCollector chunkGarbageCollector,
            JobHistoryService jobHistoryService,
            IRansomwareEarlyDetectionEngine detectionEngine,
            IUserDecisionService userDecisionService)
        {
            _dbService = dbService;
            _backupSourceFactory = backupSourceFactory;
            _localDb = localDb;
            _transferEngine = transferEngine;
            _retentionService = retentionService;
            _chunkGarbageCollector = chunkGarbageCollector;
            _jobHistoryService = jobHistoryService;
            _detectionEngine = detectionEngine;
            _userDecisionService = userDecisionService;
        }

        /// <summary>
        /// Job lookup, settings, source creation and directory creation all happen before the try,
        /// so a failure there reaches the caller as an exception. After that point every exception
        /// becomes a returned result with only JobName, FailedCount 1 and EndTime set, along with a
        /// history entry and an Error job status.
        /// </summary>
        public async Task<BackupResultDto> ExecuteAsync(
            Guid jobId,
            IProgress<BackupProgressReport>? progress = null,
            CancellationToken ct = default)
        {
            var sw = Stopwatch.StartNew();
            var job = _dbService.GetDatabaseJobById(jobId);
            var settings = _dbService.GetSettings();

            // A single id for the whole run, copied into the context and into every BackupVersion,
            // so all dumps of this run share it.
            var backupSetId = Guid.NewGuid();
            // The label uses local time in day.month.year hours:minutes form, while StartTime and
            // CreatedAtUtc use UTC.
            var jobLabel = $"{job.JobName} - {DateTime.Now:dd.MM.yyyy HH:mm}";
            var resultSummary = new BackupResultDto
            {
                JobName = job.JobName,
                StartTime = DateTime.UtcNow
            };

            var backupSource = _backupSourceFactory.Create(job);
            // A job-level DestinationPath wins; only a null path falls back to the global dump
            // path from settings.
            string workingDir = job.DestinationPath ?? settings.GlobalDatabaseDumpPath;

            if (!Directory.Exists(workingDir))
                Directory.CreateDirectory(workingDir);

            // Carries the job's options to the backup source and transfer engine.
            // MaxParallelUploads is the processor count minus one, but never below 2: 8 processors
            // give 7, while 1 or 2 processors give 2.
            var context = new BackupJobContext
            {
                JobId = job.Id,
                BackupSetId = backupSetId,
                JobLabel = jobLabel,
                DatabaseNames = job.SelectedDatabases,
                WorkingDirectory = workingDir,
                Strategy = job.Strategy,
                UseCompression = job.UseCompression,
                EncryptBeforeTransfer = job.UseEncryption,
                EncryptionKey = job.EncryptionKey,
                IsChunkingEnabled = job.IsChunkingEnabled,
                ChunkThreshold = job.ChunkThreshold,
                MaxParallelUploads = Math.Max(2, Environment.ProcessorCount - 1),
                CancellationToken = ct
            };

            // Stays null if CreateBackupAsync throws, so the finally block then has nothing to
            // delete.
            List<string> backupFiles = null;

            try
            {
                progress?.Report(new BackupProgressReport(5, "⌛ Veritabanı yedekleri hazırlanıyor...", BackupJobStatus.InProgress));
                backupFiles = await backupSource.CreateBackupAsync(context);

                // An empty result is turned into an exception so it takes the general error path,
                // with a history entry and an Error status.
                if (backupFiles == null || backupFiles.Count == 0)
                    throw new Exception("Yedeklenecek dosya bulunamadı.");

                // Erken Güvenlik Taraması (Early Detection)
                progress?.Report(new BackupProgressReport(10, "🔍 Güvenlik taraması yapılıyor...", BackupJobStatus.InProgress));
                // Throws SecurityException on ransomware or when the user declines a warning, so
                // no file is uploaded after a security stop.
                await RunEarlyDetectionAsync(backupFiles, resultSummary, ct);

                var details = new List<BackupItemDetailDto>();
                // Only successful transfers add to these totals, because a failed transfer throws
                // before the additions.
                long totalOriginal = 0, totalCompressed = 0;
                int totalChunks = 0, newChunks = 0;

                // Sizes are read from disk before any upload, so the per-file progress below
                // divides by the total of all dumps. If every dump is empty this total is zero and
                // 100 is reported instead of dividing by zero.
                long totalBytes = backupFiles.Sum(f => new FileInfo(f).Length);
                // Grows only by successful transfers, so a failed file does not move the progress
                // forward.
                long processedBytes = 0;

                // Upload (Döngü)
                foreach (var file in backupFiles)
                {
                    // This check is outside the per-file try, so cancellation here skips the
                    // remaining files and ends in the general catch.
                    ct.ThrowIfCancellationRequested();
                    string fileName = Path.GetFileName(file);
                    var fileInfo = new FileInfo(file);

                    var detail = new BackupItemDetailDto
                    {
                        ItemName = fileName,
                        FullPath = file
                    };

                    // A failure of one file is recorded in its detail and the loop moves on, so a
                    // single failed upload never aborts the remaining files. A failure once the
                    // user has cancelled is not caught here: it ends the run as an error, with no
                    // retention or completion.
                    try
                    {
                        // The per-file overrides below are written on the object returned by
                        // Clone; context itself is not changed inside the loop.
                        var transferContext = context.Clone();
                        // ChunkThreshold is in megabytes, so a threshold of 4096 becomes
                        // 4 294 967 296 bytes. Files smaller than the threshold are sent
                        // unchunked even when chunking is enabled for the job.
                        transferContext.IsChunkingEnabled = job.IsChunkingEnabled &&
                            fileInfo.Length >= job.ChunkThreshold * 1024 * 1024;
                        // Computed from the file length whatever the chunking flag is: a length
                        // one byte over a whole number of chunks counts one more chunk, and an
                        // empty file gives 0.
                        transferContext.EstimatedChunkCount = (int)Math.Ceiling((double)fileInfo.Length / Chunker.ChunkSize);

                        // .bak dosyalarında sıkıştırma atlanır
                        if (fileInfo.Extension.Equals(".bak", StringComparison.OrdinalIgnoreCase))
                        {
                            // Only this file's context loses compression; other files keep the
                            // job's setting.
                            transferContext.UseCompression = false;
                        }

                        // The 1 MiB buffer with sequential-scan and asynchronous options suits one
                        // forward read of a large dump; FileShare.Read still lets other readers
                        // open the file.
                        var fileStream = new FileStream(
                            file,
                            FileMode.Open,
                            FileAccess.Read,
                            FileShare.Read,
                            bufferSize: 1024 * 1024,
                            FileOptions.SequentialScan | FileOptions.Asynchronous);

                        // The stream is closed at the end of each iteration, before the finally
                        // block tries to delete the file.
                        await using (fileStream)
                        {
                            // The tenant and device identity from settings and the type "database"
                            // go with every transfer; progress is passed through so the engine can
                            // report its own steps.
                            var transferResult = await _transferEngine.TransferAsync(
                                fileStream,
                                transferContext,
                                settings.TenantId,
                                settings.TenantIdentifier,
                                settings.DeviceId,
                                settings.DeviceFriendlyName,
                                "database",
                                progress);

                            // Converting an unsuccessful result into an exception routes it to the
                            // per-file catch, which stores ErrorMessage on the detail.
                            if (!transferResult.IsSuccess)
                                throw new Exception(transferResult.ErrorMessage);

                            totalOriginal += transferResult.TotalOriginalSize;
                            totalCompressed += transferResult.TotalCompressedSize;
                            totalChunks += transferResult.TotalChunks;
                            newChunks += transferResult.NewChunksUploaded;

                            processedBytes += transferResult.TotalOriginalSize;
                            // Upload progress spans 30 to 100. With 200 MB of dumps and a first
                            // file of 50 MB, the report is 30 + 0.25 × 70 = 47.5.
                            double overallProgress = totalBytes > 0 ? (30.0 + ((double)processedBytes / totalBytes) * 70.0) : 100;
                            progress?.Report(new BackupProgressReport(overallProgress, $"Upload: {fileName}", BackupJobStatus.InProgress, fileName));

                            // Built only after a successful transfer, so a failed file leaves no
                            // version. The version links the run's BackupSetId and label, the
                            // tenant and device, and the chunk list returned by the engine.
                            var version = new BackupVersion
                            {
                                Id = Guid.NewGuid(),
                                OriginalFileName = fileName,
                                JobId = job.Id,
                                JobName = job.JobName,
                                BackupSetId = context.BackupSetId,
                                JobLabel = context.JobLabel,
                                TenantId = settings.TenantId,
                                TenantIdentifier = settings.TenantIdentifier,
                                DeviceId = settings.DeviceId,
                                DeviceFriendlyName = settings.DeviceFriendlyName,
                                BackupType = "database",
                                CreatedAtUtc = DateTime.UtcNow,
                                TotalOriginalSize = transferResult.TotalOriginalSize,
                                TotalCompressedSize = transferResult.TotalCompressedSize,
                                TotalChunks = transferResult.TotalChunks,
                                Chunks = transferResult.Chunks,
                                IsSuccessful = true
                            };

                            // Written per file with no rollback, so versions of files already
                            // uploaded remain even if a later step of the run throws.
                            _localDb.BackupVersions.Upsert(version);

                            detail.IsSuccess = true;
                            detail.FileSize = transferResult.TotalOriginalSize;
                        }
                    }
                    catch (Exception ex) when (!ct.IsCancellationRequested)
                    {
                        detail.IsSuccess = false;
                        detail.ErrorMessage = ex.Message;
                    }

                    details.Add(detail);
                }

                // Every file adds exactly one detail, success or failure, so TotalItems equals the
                // number of dumps whenever the loop completes.
                resultSummary.Items = details;
                resultSummary.TotalItems = details.Count;
                resultSummary.SuccessCount = details.Count(x => x.IsSuccess);
                resultSummary.FailedCount = details.Count(x => !x.IsSuccess);
                resultSummary.TotalSizeByte = totalOriginal;
                
                // Stopped before retention and collection, so DurationSeconds and LastDuration do
                // not include those steps.
                sw.Stop();
                resultSummary.EndTime = DateTime.UtcNow;
                
                // Completed is reported before retention, collection and history; if one of those
                // throws, the general catch then reports Error. Below, a MaxVersionsToKeep of zero
                // or less keeps 5 versions, and any positive value is used as it is.
                progress?.Report(new BackupProgressReport(100, "✅ Veritabanı yedekleme tamamlandı", BackupJobStatus.Completed));

                // Retention & Garbage Collection
                int keepCount = job.MaxVersionsToKeep <= 0 ? 5 : job.MaxVersionsToKeep;
                // Retention runs even when some files failed. It releases the chunk references of
                // the versions it removes, and the collector then deletes the chunks left with
                // none, so retention must finish before collection starts.
                var deletedVersions = await _retentionService.ApplyRetentionAsync(
                    job.Id, settings.TenantId, settings.DeviceId, keepCount);

                // Chunk'ları uzak sunucudan da temizle
                await _chunkGarbageCollector.RunAsync(deletedVersions,
                    settings.TenantId, settings.TenantIdentifier, settings.DeviceId, settings.DeviceFriendlyName,
                    "database");

                // Job Geçmişi Kaydı
                _jobHistoryService.Record(new BackupJobHistory
                {
                    JobId = job.Id,
                    JobName = job.JobName,
                    JobType = "database",
                    StartTime = resultSummary.StartTime,
                    EndTime = resultSummary.EndTime,
                    IsSuccess = resultSummary.FailedCount == 0,
                    TotalSizeBytes = resultSummary.TotalSizeByte,
                    SuccessCount = resultSummary.SuccessCount,
                    FailedCount = resultSummary.FailedCount,
                    DurationSeconds = sw.Elapsed.TotalSeconds
                });
                // Completed only when no file failed; otherwise Warning, even when every file
                // failed, because only an exception outside the loop gives Error. The history
                // entry above uses the same rule, and the null error clears any earlier LastError.
                UpdateJobStatus(job, resultSummary.FailedCount == 0 ? BackupJobStatus.Completed : BackupJobStatus.Warning, sw.Elapsed, resultSummary.TotalSizeByte, null);

                return resultSummary;
            }
            catch (Security.SecurityException sec)
            {
                // Ransomware vb. güvenlik sorunları
                sw.Stop();
                // This catch comes before catch (Exception) because C# uses the first matching
                // clause, so security stops are reported as security warnings instead of critical
                // errors.
                progress?.Report(new BackupProgressReport(0, $"🚨 Güvenlik Uyarısı: {sec.Message}", BackupJobStatus.Error));
                
                _jobHistoryService.Record(new BackupJobHistory
                {
                    JobId = job.Id,
                    JobName = job.JobName,
                    JobType = "database",
                    StartTime = resultSummary.StartTime,
                    EndTime = DateTime.UtcNow,
                    IsSuccess = false,
                    TotalSizeBytes = 0,
                    SuccessCount = 0,
                    FailedCount = 1,
                    DurationSeconds = sw.Elapsed.TotalSeconds,
                    ErrorMessage = sec.Message
                });
                // The size is stored as 0 and the exception message becomes LastError.
                UpdateJobStatus(job, BackupJobStatus.Error, sw.Elapsed, 0, sec.Message);

                // The caller gets no Items and no StartTime, only a failure count of 1.
                return new BackupResultDto { JobName = job.JobName, FailedCount = 1, EndTime = DateTime.UtcNow };
            }
            catch (Exception ex)
            {
                // Reached for an empty dump list, for cancellation outside the per-file catch, for
                // scan failures, and for failures in retention, collection or history. History
                // always counts one failure and zero size here.
                sw.Stop();
                progress?.Report(new BackupProgressReport(0, $"❌ Kritik Hata: {ex.Message}", BackupJobStatus.Error));
                
                _jobHistoryService.Record(new BackupJobHistory
                {
                    JobId = job.Id,
                    JobName = job.JobName,
                    JobType = "database",
                    StartTime = resultSummary.StartTime,
                    EndTime = DateTime.UtcNow,
                    IsSuccess = false,
                    TotalSizeBytes = 0,
                    SuccessCount = 0,
                    FailedCount = 1,
                    DurationSeconds = sw.Elapsed.TotalSeconds,
                    ErrorMessage = ex.Message
                });
                UpdateJobStatus(job, BackupJobStatus.Error, sw.Elapsed, 0, ex.Message);

                return new BackupResultDto { JobName = job.JobName, FailedCount = 1, EndTime = DateTime.UtcNow };
            }
            finally
            {
                // Geçici yedek dosyalarını temizle
                if (backupFiles != null)
                {
                    // Runs after every return path. A failed deletion is swallowed per file, so
                    // one locked dump neither stops deletion of the rest nor replaces the method's
                    // result.
                    foreach (var f in backupFiles)
                    {
                        try { if (File.Exists(f)) File.Delete(f); } catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Performs the same dump, scan and upload steps as ExecuteAsync, but writes no version,
        /// retention, collection, history or job status. The scan stops at the first dangerous file
        /// without asking the user, and warning-level files do not stop it. The cancellation check
        /// and the job lookup come before the try, so they reach the caller as exceptions.
        /// </summary>
        public async Task<BackupResultDto> ExecuteSequentialAsync(
            Guid jobId,
            IProgress<BackupProgressReport>? progress = null,
            CancellationToken ct = default)
        {
            var sw = Stopwatch.StartNew();
            ct.ThrowIfCancellationRequested();

            var job = _dbService.GetDatabaseJobById(jobId);
            var settings = _dbService.GetSettings();
            var resultSummary = new BackupResultDto
            {
                JobName = job.JobName,
                StartTime = DateTime.UtcNow
            };

            var backupSource = _backupSourceFactory.Create(job);
            string workingDir = job.DestinationPath ?? settings.GlobalDatabaseDumpPath;

            if (!Directory.Exists(workingDir))
                Directory.CreateDirectory(workingDir);

            // No BackupSetId or JobLabel is set, and no per-file clone is made: every transfer
            // gets this same context, so the job's chunking and compression flags apply to each
            // file as they stand.
            var context = new BackupJobContext()
            {
                JobId = job.Id,
                DatabaseNames = job.SelectedDatabases,
                WorkingDirectory = workingDir,
                Strategy = job.Strategy,
                UseCompression = job.UseCompression,
                EncryptBeforeTransfer = job.UseEncryption,
                EncryptionKey = job.EncryptionKey,
                IsChunkingEnabled = job.IsChunkingEnabled,
                ChunkThreshold = job.ChunkThreshold,
                MaxParallelUploads = Math.Max(2, Environment.ProcessorCount - 1),
                CancellationToken = ct
            };

            List<string> backupFiles = null;

            try
            {
                progress?.Report(new BackupProgressReport(5, "⌛ Veritabanı yedekleri hazırlanıyor...", BackupJobStatus.InProgress));
                ct.ThrowIfCancellationRequested();

                backupFiles = await backupSource.CreateBackupAsync(context);

                if (backupFiles == null || backupFiles.Count == 0)
                    throw new Exception("Yedeklenecek dosya bulunamadı.");

                progress?.Report(new BackupProgressReport(10, "🔍 Güvenlik taraması yapılıyor...", BackupJobStatus.InProgress));
                var scanResults = new List<(string path, DetectionResult result)>();

                foreach (var file in backupFiles)
                {
                    ct.ThrowIfCancellationRequested();

                    var fileInfo = new FileInfo(file);
                    // The threshold is in kilobytes: a setting of 64 skips files under 65 536
                    // bytes, and a setting of 0 scans every file.
                    if (fileInfo.Length < settings.MinFileSizeForDetectionKb * 1024)
                        continue;

                    var result = await _detectionEngine.AnalyzeAsync(file);
                    scanResults.Add((file, result));

                    // This method has no SecurityException catch, so the general catch turns the
                    // stop into a result with FailedCount 1, and the remaining files are not
                    // scanned.
                    if (result.Level == ThreatLevel.Dangerous)
                    {
                        throw new Security.SecurityException(
                            SecurityErrorCodes.RansomwareDetected,
                            result.Reason ?? $"🚨 Tehdit algılandı: {file}");
                    }
                }

                var details = new List<BackupItemDetailDto>();
                long totalOriginal = 0;
                int processed = 0;

                foreach (var file in backupFiles)
                {
                    ct.ThrowIfCancellationRequested();

                    processed++;
                    // Reported before each upload, after incrementing processed. With 4 files the
                    // reports are 37.5, 55, 72.5 and 90, and 100 follows on completion.
                    double overallProgress = 20.0 + ((double)processed / backupFiles.Count) * 70.0;
                    string fileName = Path.GetFileName(file);
                    var fileInfo = new FileInfo(file);

                    var detail = new BackupItemDetailDto
                    {
                        ItemName = fileName,
                        FullPath = file
                    };

                    progress?.Report(new BackupProgressReport(overallProgress, $"🚀 Upload: {fileName}", BackupJobStatus.InProgress, fileName));

                    try
                    {
                        var fileStream = new FileStream(
                            file,
                            FileMode.Open,
                            FileAccess.Read,
                            FileShare.Read,
                            bufferSize: 1024 * 1024,
                            FileOptions.SequentialScan | FileOptions.Asynchronous);

                        await using (fileStream)
                        {
                            // Both cancellation checks sit inside the per-file try, whose catch
                            // has no filter, so a cancellation here is stored as a failed file;
                            // the check at the top of the next iteration then ends the run.
                            ct.ThrowIfCancellationRequested();

                            var transferResult = await _transferEngine.TransferAsync(
                                fileStream,
                                context,
                                settings.TenantId,
                                settings.TenantIdentifier,
                                settings.DeviceId,
                                settings.DeviceFriendlyName,
                                "database",
                                progress);

                            ct.ThrowIfCancellationRequested();

                            if (!transferResult.IsSuccess)
                                throw new Exception(transferResult.ErrorMessage);

                            totalOriginal += transferResult.TotalOriginalSize;

                            detail.IsSuccess = true;
                            detail.FileSize = transferResult.TotalOriginalSize;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Unlike ExecuteAsync, this catch takes any exception, including
                        // cancellation.
                        detail.IsSuccess = false;
                        detail.ErrorMessage = ex.Message;
                    }

                    details.Add(detail);
                }

                resultSummary.Items = details;
                resultSummary.TotalItems = details.Count;
                resultSummary.SuccessCount = details.Count(x => x.IsSuccess);
                resultSummary.FailedCount = details.Count(x => !x.IsSuccess);
                resultSummary.TotalSizeByte = totalOriginal;

                sw.Stop();
                resultSummary.EndTime = DateTime.UtcNow;

                // Checked again after the summary is built, so a cancellation during the last
                // upload, which the per-file catch recorded as a failed file, still ends as the
                // error result.
                ct.ThrowIfCancellationRequested();

                progress?.Report(new BackupProgressReport(100, "✅ Veritabanı yedekleme tamamlandı", BackupJobStatus.Completed));
                return resultSummary;
            }
            catch (Exception ex)
            {
                sw.Stop();
                // Every exception, including the security stop and cancellation, ends here;
                // nothing is written to history or to the job document.
                progress?.Report(new BackupProgressReport(0, $"❌ Hata: {ex.Message}", BackupJobStatus.Error));
                return new BackupResultDto { JobName = job.JobName, FailedCount = 1, EndTime = DateTime.UtcNow };
            }
            finally
            {
                if (backupFiles != null)
                {
                    // The same cleanup as ExecuteAsync: each dump is deleted, and errors are
                    // ignored per file.
                    foreach (var f in backupFiles)
                    {
                        try
                        {
                            if (File.Exists(f))
                                File.Delete(f);
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the outcome of the run on the job document, as the database sets screen shows it.
        /// </summary>
        private void UpdateJobStatus(DatabaseJob job, BackupJobStatus status, TimeSpan duration, long size, string? error)
        {
            // Called once on each exit path of ExecuteAsync that returns normally;
            // ExecuteSequentialAsync never calls it.
            job.LastStatus = status;
            job.LastDuration = duration;
            job.LastBackupSize = size;
            job.LastError = error;
            // Stamped in UTC at call time, so it falls after retention, collection and history on
            // the success path.
            job.LastRun = DateTime.UtcNow;
            // The whole job document, with its updated status fields, is written back through the
            // database service.
            _dbService.UpsertJob(job);
        }

        /// <summary>
        /// Scans the dumps in parallel and then decides once for the whole set. Dangerous files
        /// always stop the run, warning-level files stop it only if the user declines, and when no
        /// threat is found the method returns without asking the user.
        /// </summary>
        private async Task RunEarlyDetectionAsync(IEnumerable<string> backupFiles, BackupResultDto resultSummary, CancellationToken ct)
        {
            // Settings are read again here instead of being passed in from ExecuteAsync.
            var settings = _dbService.GetSettings();
            // A concurrent bag, because the scan lambdas add results from overlapping
            // continuations; their order is not used, as results are only filtered.
            var scanResults = new ConcurrentBag<(string path, DetectionResult result)>();

            // Half the processors, but never below 2: 8 give 4, while 3 give 2.
            int maxParallel = Math.Max(2, Environment.ProcessorCount / 2);
            var semaphore = new SemaphoreSlim(maxParallel);

            await Task.WhenAll(backupFiles.Select(async file =>
            {
                // Waiting happens before the try, so a cancellation while waiting throws without
                // releasing a slot that was never taken.
                await semaphore.WaitAsync(ct);
                try
                {
                    ct.ThrowIfCancellationRequested();
                    var fileInfo = new FileInfo(file);
                    // Files under the size threshold return early and are never analysed or listed
                    // as threats.
                    if (fileInfo.Length < settings.MinFileSizeForDetectionKb * 1024)
                        return;

                    var detectionResult = await _detectionEngine.AnalyzeAsync(file);
                    scanResults.Add((file, detectionResult));
                }
                finally
                {
                    // Released in finally so a failing analysis frees its slot. The exception
                    // itself faults Task.WhenAll and leaves this method, reaching the general
                    // catch of ExecuteAsync.
                    semaphore.Release();
                }
            }));

            var resultsList = scanResults.ToList();
            // Only Dangerous and Warning levels are sorted into the two lists; results at any
            // other level are ignored.
            var summary = new ThreatSummary
            {
                RansomwareFiles = resultsList.Where(x => x.result.Level == ThreatLevel.Dangerous).Select(x => x.path).ToList(),
                SuspiciousFiles = resultsList.Where(x => x.result.Level == ThreatLevel.Warning).Select(x => x.path).ToList()
            };
            summary.HasRansomware = summary.RansomwareFiles.Any();
            summary.HasSuspicious = summary.SuspiciousFiles.Any();
            summary.JobName = resultSummary.JobName;

            if (summary.HasRansomware || summary.HasSuspicious)
            {
                // The dialog is shown even when ransomware was found, but in that case the answer
                // does not change the outcome.
                bool userApproved = await _userDecisionService.ShowThreatDialogAsync(summary);
                
                if (summary.HasRansomware)
                {
                    throw new SecurityException(SecurityErrorCodes.RansomwareDetected, "Ransomware tespit edildi! Dosya yedekleme güvenlik nedeniyle durduruldu.");
                }
                
                // Reached only when the findings are warning-level alone; approval returns
                // normally and the uploads proceed.
                if (!userApproved)
                {
                    throw new SecurityException(SecurityErrorCodes.OperationCancelled, "Kullanıcı şüpheli aktivite nedeniyle işlemi iptal etti.");
                }
            }
        }
    }
}
