/*
 * Runs one file backup job end to end. It scans the source folders for threats, backs every source
 * path up into one version, diffs that version against the latest stored one and copies files to
 * the destination for non-Cloud targets. It then stores the version, applies retention and records
 * the job's status. ExecuteAsync drives the private helpers in that order; DatabaseService
 * supplies the job and settings and receives the final status. Exceptions inside the main try
 * become an AttentionRequired result rather than propagating.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Models;
using EvvaTix.SaaS.Backup.Agent.Core.Security;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Shared.Dtos;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace EvvaTix.SaaS.Backup.Agent.Core.Engine.Managers
{
    public class BackupFileManager : IBackupFileManager
    {
        /// <summary>
        /// The three engines do the chunked backup, the incremental diff and the version pruning,
        /// and ExecuteAsync calls them in that order.
        /// </summary>
        private readonly FileBackupEngine _backupEngine;
        private readonly FileSnapshotEngine _snapshotEngine;
        private readonly FileRetentionEngine _retentionEngine;
        /// <summary>
        /// Read twice per run for the newest non-deleted version of the job, and written once with
        /// the new version.
        /// </summary>
        private readonly IFileVersionRepository _versionRepo;
        private readonly ChunkReferenceManager _chunkRefs;
        private readonly IChunkStorage _storage;
        /// <summary>
        /// Supplies the job and agent settings and persists the job's last status through
        /// UpdateJobStatus.
        /// </summary>
        private readonly DatabaseService _databaseService;
        /// <summary>
        /// Both this and _userDecisionService are used only by RunEarlyDetectionAsync, before any
        /// file is backed up.
        /// </summary>
        private readonly IRansomwareEarlyDetectionEngine _detectionEngine;
        private readonly IUserDecisionService _userDecisionService;

        public BackupFileManager(
            FileBackupEngine backupEngine,
            FileSnapshotEngine snapshotEngine,
            FileRetentionEngine retentionEngine,
            IFileVersionRepository versionRepo,
            ChunkReferenceManager chunkRefs,
            IChunkStorage storage,
            DatabaseService databaseService,
            IRansomwareEarlyDetectionEngine detectionEngine,
            IUserDecisionService userDecisionService)
        {
            _backupEngine = backupEngine;
            _snapshotEngine = snapshotEngine;
            _retentionEngine = retentionEngine;
            _versionRepo = versionRepo;
            _chunkRefs = chunkRefs;
            _storage = storage;
            _databaseService = databaseService;
            _detectionEngine = detectionEngine;
            _userDecisionService = userDecisionService;
        }

        /// <summary>
        /// Every entry of SourcePaths is backed up into one version.
        /// </summary>
        public async Task<BackupResultDto> ExecuteAsync(Guid jobId, IProgress<BackupProgressReport>? progress = null, CancellationToken ct = default)
        {
            // The stopwatch spans the whole run, threat scan included, and its elapsed time
            // becomes the job's LastDuration.
            var sw = Stopwatch.StartNew();
            var job = _databaseService.GetDocumentJobById(jobId);
            var settings = _databaseService.GetSettings();
            // A fresh set id per run, carried in the context and stamped on the saved version.
            Guid currentSetId = Guid.NewGuid();
            // Built before the null check, hence job?.; it reads as the job name, a dash, and the
            // local date and time to the minute, day first.
            string currentJobLabel = $"{job?.JobName} - {DateTime.Now:dd.MM.yyyy HH:mm}";

            // These checks and the scan below run before the try block, so their exceptions reach
            // the caller and the job status is not updated.
            if (job == null) throw new Exception("Yedekleme görevi bulunamadı.");

            // Only the first entry is tested; an empty SourcePaths list also fails here because
            // FirstOrDefault yields null.
            if (string.IsNullOrEmpty(job.SourcePaths.FirstOrDefault())) throw new Exception("Kaynak yol tanımlanmamış.");

            var resultSummary = new BackupResultDto
            {
                JobName = job.JobName,
                StartTime = DateTime.UtcNow
            };

            // A ransomware finding or a declined threat dialog throws SecurityException from here.
            await RunEarlyDetectionAsync(job.SourcePaths, resultSummary, ct);

            // Latest non-deleted version for this job; when it exists the run counts as a resume
            // and the engine merges the files into its list.
            var latestVersion = _versionRepo.GetAll()
                .Where(x => x.JobId == job.Id && !x.IsDeleted)
                .OrderByDescending(x => x.CreatedAtUtc)
                .FirstOrDefault();

            // Only a job with no stored, non-deleted version runs with IsResume false.
            bool isResume = latestVersion != null;

            var context = new BackupJobContext
            {
                JobId = job.Id,
                BackupSetId = currentSetId,
                JobLabel = currentJobLabel,
                WorkingDirectory = job.DestinationPath,
                UseCompression = job.UseCompression,
                EncryptBeforeTransfer = job.UseEncryption,
                IsChunkingEnabled = job.IsChunkingEnabled,
                ChunkThreshold = job.ChunkThreshold,
                EncryptionKey = job.EncryptionKey,
                MaxParallelUploads = Environment.ProcessorCount,
                CancellationToken = ct,
                IsResume = isResume,
                EnableResumeUpload = job.EnableResumeUpload,
                EnableAutoRetry = job.EnableAutoRetry,
                RetryCount = job.RetryCount,
                RetryDelaySeconds = job.RetryDelaySeconds
            };

            try
            {
                // This class reports 5 percent here, 60 to 90 during the copy and 100 at the end;
                // each failure path reports 0.
                progress?.Report(new BackupProgressReport(5, "🔍 Dosyalar analiz ediliyor...", BackupJobStatus.Running));
                // Each source path adds its files to the version the previous one returned.
                var newVersion = latestVersion;
                foreach (var sourcePath in job.SourcePaths)
                    newVersion = await _backupEngine.BackupAsync(
                        sourcePath, context, settings.TenantId, settings.TenantIdentifier, settings.DeviceId, settings.DeviceFriendlyName, "file", progress, newVersion);

                // Like the query above, deleted versions are left out, so the incremental base is
                // never a version that retention removed.
                var previousVersion = _versionRepo.GetAll()
                    .Where(v => v.JobId == jobId && !v.IsDeleted)
                    .OrderByDescending(v => v.CreatedAtUtc)
                    .FirstOrDefault();

                // With no earlier version the merged result is saved whole; otherwise only what
                // CreateIncremental returns is saved.
                var versionToSave = previousVersion != null
                    ? _snapshotEngine.CreateIncremental(previousVersion, newVersion)
                    : newVersion;

                versionToSave.BackupSetId = context.BackupSetId;
                versionToSave.JobLabel = context.JobLabel;
                versionToSave.BackupType = "file";
                versionToSave.JobId = jobId;
                versionToSave.TenantId = settings.TenantId;
                versionToSave.DeviceId = settings.DeviceId;
                versionToSave.JobName = job.JobName;
                versionToSave.IsSuccessful = true;
                // Both totals get the summed file sizes, so the stored compressed size equals the
                // original; files of 100 and 300 bytes give 400 for each.
                versionToSave.TotalOriginalSize = versionToSave.TotalCompressedSize = versionToSave.Files.Sum(f => f.Size);
                // Sums chunk entries over all files, so a hash repeated across files is counted
                // each time.
                versionToSave.TotalChunks = versionToSave.Files.Sum(f => f.Chunks.Count);

                List<BackupItemDetailDto> fileSummaries;
                // A Cloud target has no destination folder and so no copy step: every file is reported
                // as successful with its recorded size. Local and Network sets copy into the destination.
                if (job.BackupTargetType == BackupTargetType.Cloud)
                {
                    fileSummaries = versionToSave.Files.Select(f => new BackupItemDetailDto { ItemName = f.RelativePath, IsSuccess = true, FileSize = f.Size }).ToList();
                }
                else
                {
                    fileSummaries = await CopyFilesToDestinationAsync(versionToSave, job, progress, ct);
                }

                resultSummary.Items = fileSummaries;
                resultSummary.TotalItems = fileSummaries.Count;
                resultSummary.SuccessCount = fileSummaries.Count(x => x.IsSuccess);
                resultSummary.FailedCount = fileSummaries.Count(x => !x.IsSuccess);
                // Failed copies carry no FileSize, so TotalSizeByte counts only the files that
                // were copied.
                resultSummary.TotalSizeByte = fileSummaries.Sum(x => x.FileSize);

                // Stored with IsSuccessful true even when some copies failed; failures only turn
                // the job status to Warning below.
                _versionRepo.Add(versionToSave);

                // Runs after the new version is stored. A non-positive MaxVersionsToKeep falls
                // back to 5, and a non-positive FileRetentionDays leaves the age limit unset, so 0
                // and 30 give KeepLastN 5 and KeepDays 30.
                _retentionEngine.ApplyPolicy(job.Id, new RetentionPolicy
                {
                    KeepLastN = job.MaxVersionsToKeep > 0 ? job.MaxVersionsToKeep : 5,
                    KeepDays = job.FileRetentionDays > 0 ? job.FileRetentionDays : null
                });

                sw.Stop();
                resultSummary.EndTime = DateTime.UtcNow;

                // Any failed copy makes the run Warning, and LastError holds the failure count;
                // with none, LastError is set to an empty string.
                var finalStatus = resultSummary.FailedCount == 0 ? BackupJobStatus.Completed : BackupJobStatus.Warning;
                UpdateJobStatus(job, finalStatus, sw.Elapsed, resultSummary.FailedCount > 0 ? $"{resultSummary.FailedCount} hata mevcut." : string.Empty);

                progress?.Report(new BackupProgressReport(100, "✅ İşlem tamamlandı.", finalStatus));
                return resultSummary;
            }
            catch (SecurityException ex)
            {
                // A security failure raised inside the try ends as AttentionRequired, with the
                // exception message as LastError; the result has FailedCount 1 and drops any items
                // gathered.
                sw.Stop();
                progress?.Report(new BackupProgressReport(0, $"🚨 Güvenlik uyarısı: {ex.Message}", BackupJobStatus.AttentionRequired));
                UpdateJobStatus(job, BackupJobStatus.AttentionRequired, sw.Elapsed, ex.Message);

                return new BackupResultDto
                {
                    JobName = job.JobName,
                    EndTime = DateTime.UtcNow,
                    FailedCount = 1,
                };
            }
            catch (Exception ex)
            {
                // Every other exception, cancellation included, is reported and stored the same
                // way with a prefixed message instead of being rethrown.
                sw.Stop();
                string errorMsg = $"❌ Beklenmeyen hata oluştu: {ex.Message}";
                progress?.Report(new BackupProgressReport(0, errorMsg, BackupJobStatus.AttentionRequired));
                UpdateJobStatus(job, BackupJobStatus.AttentionRequired, sw.Elapsed, errorMsg);

                return new BackupResultDto
                {
                    JobName = job.JobName,
                    EndTime = DateTime.UtcNow,
                    FailedCount = 1,
                };
            }
        }

        /// <summary>
        /// Copies each file of the version from the first source path holding it (else from the
        /// version's RootPath) to the job destination and returns one detail entry per file attempted.
        /// </summary>
        private async Task<List<BackupItemDetailDto>> CopyFilesToDestinationAsync(BackupVersion version, DocumentJob job, IProgress<BackupProgressReport>? progress, CancellationToken ct)
        {
            var details = new List<BackupItemDetailDto>();
            // Nothing to copy gives an empty list, which the caller counts as zero items and a
            // Completed run.
            if (version?.Files == null)
                return details;

            bool isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

            // Ağ Yolu Yetki Kontrolü
            if (job.DestinationPath.StartsWith(@"\\") || job.DestinationPath.StartsWith("//"))
            {
                if (isWindows) await HandleWindowsNetworkAuth(job.DestinationPath);
                else CheckUnixPermissions(job.DestinationPath);
            }

            if (!Directory.Exists(job.DestinationPath))
                Directory.CreateDirectory(job.DestinationPath);

            long totalBytes = version.Files.Sum(f => f.Size);
            // Clamping to 1 keeps the percent division defined when every file is empty.
            if (totalBytes == 0) totalBytes = 1;
            long processedBytes = 0;

            foreach (var file in version.Files)
            {
                // Cancellation ends the run with an error, so no version is saved as complete.
                ct.ThrowIfCancellationRequested();

                string destPath = Path.Combine(job.DestinationPath, file.RelativePath);
                // The first source root that holds the relative path wins. Otherwise RootPath is
                // used, and if that path is missing too, the copy retries before failing, since
                // FileNotFoundException is an IOException.
                string sourceFilePath = job.SourcePaths.Select(p => Path.Combine(p, file.RelativePath)).FirstOrDefault(File.Exists) ?? Path.Combine(version.RootPath, file.RelativePath);

                string? destDir = Path.GetDirectoryName(destPath);
                // Folder creation sits outside the per-file try, so a failure here stops the whole
                // copy and ends the run through the general catch.
                if (!string.IsNullOrEmpty(destDir) && !Directory.Exists(destDir))
                    Directory.CreateDirectory(destDir);

                var fileResult = new BackupItemDetailDto
                {
                    ItemName = file.RelativePath,
                    FullPath = destPath,
                };

                try
                {
                    progress?.Report(new BackupProgressReport(60, $"Kopyalama başlatılıyor: {file.RelativePath}", BackupJobStatus.Running, file.RelativePath));
                    await CopyWithRetryAsync(sourceFilePath, destPath, ct);
                    processedBytes += file.Size;
                    // The copy phase maps bytes onto 60 to 90 percent: files of 100, 200 and 700
                    // bytes report 63, 69 and 90 after each copy.
                    double currentPercent = 60 + ((double)processedBytes / totalBytes) * 30.0;
                    progress?.Report(new BackupProgressReport(currentPercent, $"Kopyalanıyor: {file.RelativePath}", BackupJobStatus.Running, file.RelativePath));
                    fileResult.IsSuccess = true;
                    fileResult.FileSize = file.Size;
                }
                catch (Exception fileEx) when (!ct.IsCancellationRequested)
                {
                    fileResult.IsSuccess = false;
                    fileResult.ErrorMessage = fileEx.Message;
                }
                details.Add(fileResult);
            }
            return details;
        }

        /// <summary>
        /// Makes up to three attempts. The first two IOExceptions each wait 1.5 seconds and retry,
        /// the third propagates, and any other exception propagates at once.
        /// </summary>
        private async Task CopyWithRetryAsync(string source, string target, CancellationToken ct)
        {
            int retry = 0;
            // The loop ends only by the break on success or by an exception, since retry never
            // passes 2.
            while (retry < 3)
            {
                try
                {
                    // ReadWrite sharing lets the source be read while another process has it open
                    // for writing.
                    using var sourceStream = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 81920, true);
                    // Create truncates an existing target, and both streams are disposed when the
                    // try block exits, so each retry reopens them and starts from an empty file.
                    using var destStream = new FileStream(target, FileMode.Create, FileAccess.Write, FileShare.None, 81920, true);
                    await sourceStream.CopyToAsync(destStream, ct);
                    await destStream.FlushAsync(ct);
                    break;
                }
                catch (IOException) when (retry < 2)
                {
                    retry++;
                    // The delay honours ct, so cancelling during a wait throws instead of
                    // retrying.
                    await Task.Delay(1500, ct);
                }
            }
        }

        /// <summary>
        /// Forces an access check by reading the first entry of an existing directory. Access
        /// denial becomes a general Exception naming the path; a missing directory passes, and
        /// other errors propagate unchanged.
        /// </summary>
        private async Task HandleWindowsNetworkAuth(string path)
        {
            try
            {
                if (Directory.Exists(path)) _ = Directory.EnumerateFileSystemEntries(path).Any();
            }
            catch (UnauthorizedAccessException) { throw new Exception($"❌ Windows ağ yetki hatası: {path}"); }
        }

        /// <summary>
        /// Rejects an existing destination whose attributes report ReadOnly; a missing directory
        /// passes and is created later by the caller.
        /// </summary>
        private void CheckUnixPermissions(string path)
        {
            var dir = new DirectoryInfo(path);
            if (dir.Exists && dir.Attributes.HasFlag(FileAttributes.ReadOnly))
                throw new Exception("❌ Dizin salt okunur (Read-Only).");
        }

        private async Task SafeDeleteFileAsync(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath)) return;
            for (int i = 0; i < 10; i++)
            {
                try { File.Delete(filePath); break; }
                catch (IOException) { await Task.Delay(500); }
                catch { break; }
            }
        }

        /// <summary>
        /// Overwrites the last-run fields on the passed job object and upserts it; ExecuteAsync
        /// calls it on the success path and in both catch blocks.
        /// </summary>
        private void UpdateJobStatus(DocumentJob job, BackupJobStatus status, TimeSpan duration, string error)
        {
            job.LastStatus = status;
            job.LastDuration = duration;
            job.LastError = error;
            job.LastRun = DateTime.UtcNow;
            _databaseService.UpsertDocumentJob(job);
        }

        /// <summary>
        /// Scans every file under the existing source folders and asks the user when threats are
        /// found. It throws SecurityException to stop the backup.
        /// </summary>
        private async Task RunEarlyDetectionAsync(IEnumerable<string> sourcePaths, BackupResultDto resultSummary, CancellationToken ct)
        {
            var settings = _databaseService.GetSettings();

            // Lazy and recursive; a source path that is not an existing directory, such as a
            // single file, is skipped.
            IEnumerable<string> allFiles = sourcePaths.Where(Directory.Exists).SelectMany(p => Directory.EnumerateFiles(p, "*", SearchOption.AllDirectories));

            var scanResults = new System.Collections.Concurrent.ConcurrentBag<(string filePath, DetectionResult result)>();
            // Half the logical processors, at least 2: 8 gives 4, while 2 or 3 give 2.
            int maxConcurrency = Math.Max(2, Environment.ProcessorCount / 2);
            var semaphore = new SemaphoreSlim(maxConcurrency);

            // Task.WhenAll starts one task per file up front, and the semaphore limits how many
            // analyse at a time.
            await Task.WhenAll(allFiles.Select(async file =>
            {
                // The wait comes before the try, so a cancelled wait never releases a slot it did
                // not take.
                await semaphore.WaitAsync(ct);
                try
                {
                    ct.ThrowIfCancellationRequested();
                    var fi = new FileInfo(file);
                    // Files below the configured size are not analysed; a setting of 64 skips
                    // anything under 65536 bytes.
                    if (fi.Length < settings.MinFileSizeForDetectionKb * 1024) return;

                    var detection = await _detectionEngine.AnalyzeAsync(file);
                    scanResults.Add((file, detection));
                }
                finally { semaphore.Release(); }
            }));

            var results = scanResults.ToList();
            // Only the Dangerous and Warning levels are collected; any other level is ignored.
            var summary = new ThreatSummary
            {
                JobName = resultSummary.JobName,
                RansomwareFiles = results.Where(x => x.result.Level == ThreatLevel.Dangerous).Select(x => x.filePath).ToList(),
                SuspiciousFiles = results.Where(x => x.result.Level == ThreatLevel.Warning).Select(x => x.filePath).ToList()
            };

            summary.HasRansomware = summary.RansomwareFiles.Any();
            summary.HasSuspicious = summary.SuspiciousFiles.Any();
            summary.JobName = resultSummary.JobName;

            if (summary.HasRansomware || summary.HasSuspicious)
            {
                // The dialog appears for either kind of finding, but the answer only matters when
                // no ransomware was found.
                bool userApproved = await _userDecisionService.ShowThreatDialogAsync(summary);
                // Ransomware varsa kesinlikle yedeklemeyi durdur.
                if (summary.HasRansomware) throw new SecurityException(SecurityErrorCodes.RansomwareDetected, "Ransomware tespit edildi! Dosya yedekleme güvenlik nedeniyle durduruldu.");
                if (!userApproved) throw new SecurityException(SecurityErrorCodes.OperationCancelled, "Kullanıcı şüpheli aktivite nedeniyle işlemi iptal etti.");
            }
        }
    }
}
