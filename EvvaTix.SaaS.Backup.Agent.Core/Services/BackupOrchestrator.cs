/*
 * Runs a stored database or document backup job end to end and returns a BackupReport. Each run
 * resumes the newest unsuccessful BackupVersion of the job, or creates a new one. It then streams
 * every file through the transfer engine one after another, deciding chunking per file, summing
 * sizes and collecting chunk descriptors without duplicate hashes. Whatever the outcome, the
 * version record is upserted in the local database so a failed run can be resumed. Only the
 * database path builds its files through a backup source, applies retention and chunk garbage
 * collection after success, and deletes its temporary files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services;

public class BackupOrchestrator
{
    private readonly LocalDbContext _dbContext;
    private readonly ITransferEngine _transferEngine;
    private readonly IBackupSourceFactory _sourceFactory;
    private readonly IRetentionService _retentionService;
    private readonly IChunkGarbageCollector _chunkGarbageCollector;

    public BackupOrchestrator(
        LocalDbContext dbContext,
        ITransferEngine transferEngine,
        IBackupSourceFactory sourceFactory,
        IRetentionService retentionService,
        IChunkGarbageCollector chunkGarbageCollector)
    {
        _dbContext = dbContext;
        _transferEngine = transferEngine;
        _sourceFactory = sourceFactory;
        _retentionService = retentionService;
        _chunkGarbageCollector = chunkGarbageCollector;
    }

    /// <summary>
    /// Throws only when the job is missing. Failures while building and sending files, including
    /// cancellation, are caught and returned in the report with IsSuccess false.
    /// </summary>
    public async Task<BackupReport> RunDatabaseBackupAsync(
        Guid jobId,
        string tenantId,
        string tenantIdentifier,
        string deviceId,
        string deviceFriendlyName,
        CancellationToken cancellationToken = default)
    {
        var job = _dbContext.DatabaseJobs.FindById(jobId) ?? throw new Exception("Job bulunamadı.");
        var report = new BackupReport { JobName = job.JobName, StartTime = DateTime.UtcNow };
        List<string>? backupFilePaths = null;
        
        // The resume target is the latest unsuccessful version of this job by CreatedAtUtc.
        // Reusing it keeps its Id, creation time and chunk list, so chunks recorded by an earlier
        // failed run stay on it.
        var incompleteVersion = _dbContext.BackupVersions.Find(x => x.JobId == job.Id && !x.IsSuccessful, 0, int.MaxValue)
            .OrderByDescending(x => x.CreatedAtUtc)
            .FirstOrDefault();

        var backupVersion = incompleteVersion ?? new BackupVersion
        {
            Id = Guid.NewGuid(),
            JobId = job.Id,
            JobName = job.JobName,
            TenantId = tenantId,
            TenantIdentifier = tenantIdentifier,
            DeviceId = deviceId,
            DeviceFriendlyName = deviceFriendlyName,
            BackupType = "database",
            CreatedAtUtc = DateTime.UtcNow,
            IsSuccessful = false,
            Chunks = new List<ChunkDescriptor>()
        };

        try
        {
            var source = _sourceFactory.Create(job);
            
            // Template shared by every file; IsResume is true only when an unfinished version was
            // found, and parallel uploads are fixed at 4.
            var context = new BackupJobContext
            {
                JobId = job.Id,
                DatabaseNames = job.SelectedDatabases.ToList(),
                WorkingDirectory = Path.GetTempPath(),
                UseCompression = job.UseCompression,
                EncryptBeforeTransfer = job.UseEncryption,
                EncryptionKey = job.EncryptionKey,
                IsChunkingEnabled = job.IsChunkingEnabled,
                ChunkThreshold = job.ChunkThreshold,
                MaxParallelUploads = 4,
                CancellationToken = cancellationToken,
                IsResume = incompleteVersion != null,
                EnableResumeUpload = job.EnableResumeUpload,
                EnableAutoRetry = job.EnableAutoRetry,
                RetryCount = job.RetryCount,
                RetryDelaySeconds = job.RetryDelaySeconds
            };

            var progress = new Progress<BackupProgressReport>(p =>
            {
            });

            // The source creates the backup files and returns their paths; the finally block
            // deletes these paths whatever the outcome.
            backupFilePaths = await source.CreateBackupAsync(context);

            long totalOriginal = 0;
            long totalCompressed = 0;
            int totalChunks = 0;
            int newChunks = 0;

            // Files go one at a time. The first failure stops the loop, but chunks of files
            // already sent stay on the version and are saved with it as unsuccessful.
            foreach (var file in backupFilePaths)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var fileInfo = new FileInfo(file);
                
                // Cloned so that chunking, estimate and compression changes for one file don't
                // carry over to the next.
                var ctx = context.Clone();
                // ChunkThreshold is in MiB. For example, 100 gives 104,857,600 bytes, and a 250
                // MiB file then gives an estimate of ceil(250 / 4) = 63 chunks of 4 MiB. Smaller
                // files go as a single piece.
                long chunkThresholdBytes = job.ChunkThreshold * 1024 * 1024;
                ctx.IsChunkingEnabled = job.IsChunkingEnabled && fileInfo.Length >= chunkThresholdBytes;
                ctx.EstimatedChunkCount = ctx.IsChunkingEnabled
                    ? (int)Math.Ceiling((double)fileInfo.Length / Chunker.ChunkSize)
                    : 1;

                // Turns compression off for .bak files only, matched case-insensitively; other
                // files keep the job's setting.
                if (fileInfo.Extension.Equals(".bak", StringComparison.OrdinalIgnoreCase))
                {
                    ctx.UseCompression = false;
                }

                // Opened for reading with read sharing and a 1 MiB buffer; await using inside the
                // loop closes each file before the next one opens.
                await using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read, 1024 * 1024, FileOptions.SequentialScan | FileOptions.Asynchronous);

                var result = await _transferEngine.TransferAsync(
                    stream, ctx, tenantId, tenantIdentifier, deviceId, deviceFriendlyName, "database", progress);

                // Turns an engine failure into an exception, so the catch below records its
                // message on both the version and the report.
                if (!result.IsSuccess)
                    throw new Exception(result.ErrorMessage);

                totalOriginal += result.TotalOriginalSize;
                totalCompressed += result.TotalCompressedSize;
                totalChunks += result.TotalChunks;
                newChunks += result.NewChunksUploaded;

                // Adds each chunk once by Hash. If two files, or an earlier run of a resumed
                // version, produced the same hash, the descriptor is kept once, while TotalChunks
                // still counts it each time.
                foreach (var chunk in result.Chunks)
                {
                    if (!backupVersion.Chunks.Any(x => x.Hash == chunk.Hash))
                    {
                        backupVersion.Chunks.Add(chunk);
                    }
                }
            }

            // Totals cover only this run's files and replace, rather than add to, any values a
            // resumed version held.
            backupVersion.TotalOriginalSize = totalOriginal;
            backupVersion.TotalCompressedSize = totalCompressed;
            backupVersion.TotalChunks = totalChunks;
            backupVersion.NewChunksUploaded = newChunks;
            backupVersion.IsSuccessful = true;
            backupVersion.CompletedAtUtc = DateTime.UtcNow;

            report.TotalOriginalSize = totalOriginal;
            report.TotalCompressedSize = totalCompressed;
            report.TotalChunks = totalChunks;
            report.IsSuccess = true;
        }
        catch (OperationCanceledException)
        {
            backupVersion.IsSuccessful = false;
            backupVersion.ErrorMessage = "İşlem iptal edildi.";
            report.IsSuccess = false;
            report.ErrorMessage = "İşlem iptal edildi.";
        }
        catch (Exception ex)
        {
            backupVersion.IsSuccessful = false;
            backupVersion.ErrorMessage = ex.Message;
            report.IsSuccess = false;
            report.ErrorMessage = ex.Message;
        }
        finally
        {
            // Successful runs already set the time. On failure, ??= keeps an existing value, so a
            // resumed version that failed again keeps the time from its earlier run.
            backupVersion.CompletedAtUtc ??= DateTime.UtcNow;
            // Saved in every outcome; an unsuccessful record is what the next run picks up as its
            // resume target.
            _dbContext.BackupVersions.Upsert(backupVersion);

            // A retention or cleanup error is noted on the report; it does not undo the stored
            // backup, skip the temporary file removal below or reach the caller.
            if (backupVersion.IsSuccessful)
            {
                try
                {
                    // Zero or a negative MaxVersionsToKeep falls back to keeping 5 versions.
                    int versionsToKeep = job.MaxVersionsToKeep <= 0 ? 5 : job.MaxVersionsToKeep;
                    // The versions removed by retention are handed to the chunk collector together
                    // with the tenant and device.
                    var deletedVersions = await _retentionService.ApplyRetentionAsync(job.Id, tenantId, deviceId, versionsToKeep);

                    await _chunkGarbageCollector.RunAsync(deletedVersions, tenantId, tenantIdentifier, deviceId, deviceFriendlyName, "database");
                }
                catch (Exception ex)
                {
                    // The report stays IsSuccess true; only its message carries the retention or
                    // cleanup error.
                    report.ErrorMessage = ex.Message;
                }
            }

            report.EndTime = DateTime.UtcNow;
            
            // Null when creating the backup files failed, so there is nothing to remove; each
            // delete error is ignored so the remaining files are still tried.
            if (backupFilePaths != null)
            {
                foreach (var file in backupFilePaths)
                {
                    try 
                    { 
                        if (File.Exists(file)) File.Delete(file); 
                    } 
                    catch { }
                }
            }
        }

        return report;
    }

    /// <summary>
    /// Same flow as the database run, but it reads job.SourcePaths directly. Files are not created
    /// or deleted here, BackupType is "file", .bak files keep compression, and no retention or
    /// chunk collection runs.
    /// </summary>
    public async Task<BackupReport> RunDocumentBackupAsync(
        Guid jobId,
        string tenantId,
        string tenantIdentifier,
        string deviceId,
        string deviceFriendlyName,
        CancellationToken cancellationToken = default)
    {
        var job = _dbContext.DocumentJobs.FindById(jobId) ?? throw new Exception("Document job bulunamadı.");
        var report = new BackupReport { JobName = job.JobName, StartTime = DateTime.UtcNow };

        var incompleteVersion = _dbContext.BackupVersions.Find(x => x.JobId == job.Id && !x.IsSuccessful, 0, int.MaxValue)
            .OrderByDescending(x => x.CreatedAtUtc)
            .FirstOrDefault();

        var backupVersion = incompleteVersion ?? new BackupVersion
        {
            Id = Guid.NewGuid(),
            JobId = job.Id,
            JobName = job.JobName,
            TenantId = tenantId,
            TenantIdentifier = tenantIdentifier,
            DeviceId = deviceId,
            DeviceFriendlyName = deviceFriendlyName,
            BackupType = "file",
            CreatedAtUtc = DateTime.UtcNow,
            IsSuccessful = false,
            Chunks = new List<ChunkDescriptor>()
        };

        try
        {
            var context = new BackupJobContext
            {
                JobId = job.Id,
                WorkingDirectory = Path.GetTempPath(),
                UseCompression = job.UseCompression,
                EncryptBeforeTransfer = job.UseEncryption,
                EncryptionKey = job.EncryptionKey,
                IsChunkingEnabled = job.IsChunkingEnabled,
                ChunkThreshold = job.ChunkThreshold,
                MaxParallelUploads = 4,
                CancellationToken = cancellationToken,
                IsResume = incompleteVersion != null,
                EnableResumeUpload = job.EnableResumeUpload,
                EnableAutoRetry = job.EnableAutoRetry,
                RetryCount = job.RetryCount,
                RetryDelaySeconds = job.RetryDelaySeconds
            };

            var progress = new Progress<BackupProgressReport>(p =>
            {
            });

            long totalOriginal = 0;
            long totalCompressed = 0;
            int totalChunks = 0;
            int newChunks = 0;
            
            // Missing paths are skipped without error; if none exist, the run succeeds with zero
            // totals and adds no chunks.
            foreach (var filePath in job.SourcePaths)
            {
                if (!File.Exists(filePath)) continue;
                
                cancellationToken.ThrowIfCancellationRequested();
                var fileInfo = new FileInfo(filePath);
                
                var ctx = context.Clone();
                // Same per-file MiB threshold as the database run: below it the file goes as a
                // single piece.
                long thresholdBytes = job.ChunkThreshold * 1024 * 1024;
                ctx.IsChunkingEnabled = job.IsChunkingEnabled && fileInfo.Length >= thresholdBytes;
                ctx.EstimatedChunkCount = ctx.IsChunkingEnabled
                    ? (int)Math.Ceiling((double)fileInfo.Length / Chunker.ChunkSize)
                    : 1;

                await using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 1024 * 1024, FileOptions.SequentialScan | FileOptions.Asynchronous);

                var result = await _transferEngine.TransferAsync(
                    stream, ctx, tenantId, tenantIdentifier, deviceId, deviceFriendlyName, "file", progress);

                if (!result.IsSuccess)
                    throw new Exception(result.ErrorMessage);

                totalOriginal += result.TotalOriginalSize;
                totalCompressed += result.TotalCompressedSize;
                totalChunks += result.TotalChunks;
                newChunks += result.NewChunksUploaded;

                foreach (var chunk in result.Chunks)
                {
                    if (!backupVersion.Chunks.Any(x => x.Hash == chunk.Hash))
                    {
                        backupVersion.Chunks.Add(chunk);
                    }
                }
            }

            backupVersion.TotalOriginalSize = totalOriginal;
            backupVersion.TotalCompressedSize = totalCompressed;
            backupVersion.TotalChunks = totalChunks;
            backupVersion.NewChunksUploaded = newChunks;
            backupVersion.IsSuccessful = true;
            backupVersion.CompletedAtUtc = DateTime.UtcNow;

            report.TotalOriginalSize = totalOriginal;
            report.TotalCompressedSize = totalCompressed;
            report.TotalChunks = totalChunks;
            report.IsSuccess = true;
        }
        catch (OperationCanceledException)
        {
            backupVersion.IsSuccessful = false;
            backupVersion.ErrorMessage = "İşlem iptal edildi.";
            report.IsSuccess = false;
            report.ErrorMessage = "İşlem iptal edildi.";
        }
        catch (Exception ex)
        {
            backupVersion.IsSuccessful = false;
            backupVersion.ErrorMessage = ex.Message;
            report.IsSuccess = false;
            report.ErrorMessage = ex.Message;
        }
        finally
        {
            // Saved in every outcome, so an unsuccessful record becomes the next run's resume
            // target.
            backupVersion.CompletedAtUtc ??= DateTime.UtcNow;
            _dbContext.BackupVersions.Upsert(backupVersion);
            report.EndTime = DateTime.UtcNow;
        }

        return report;
    }
}
