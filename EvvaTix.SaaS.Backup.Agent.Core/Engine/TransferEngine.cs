/*
 * Copies a source stream into content-addressed storage, keying each piece by the lowercase hex
 * SHA-256 of its bytes. Seekable streams at or above the context's size threshold go through the
 * chunker when chunking is enabled; every other stream is buffered whole and sent as one piece.
 * Each piece the storage does not already hold is uploaded through a retry loop, then downloaded
 * back and re-hashed to confirm it arrived intact. Only after the whole stream succeeds are local
 * reference counts raised. Any exception, cancellation included, becomes a failed result that
 * carries the partial totals so far.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;
using EvvaTix.SaaS.Backup.Shared.Dtos;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;
using System.Security.Cryptography;
using System.Text.Json;

namespace EvvaTix.SaaS.Backup.Agent.Core.Engine
{
    /// <summary>
    /// Holds no per-transfer state; all counters and lists live inside TransferAsync, so each call
    /// starts from zero.
    /// </summary>
    public class TransferEngine : ITransferEngine
    {
        private readonly Chunker _chunker;
        private readonly IChunkStorage _storage;
        /// <summary>
        /// Local store for per-hash reference counts, written only by UpdateChunkReferences.
        /// </summary>
        private readonly LocalDbContext _localDbContext;

        public TransferEngine(Chunker chunker, IChunkStorage storage, LocalDbContext localDbContext)
        {
            _chunker = chunker;
            _storage = storage;
            _localDbContext = localDbContext;
        }

        /// <summary>
        /// Fills chunkDescriptors and the size counters as pieces are processed, so the success and
        /// failure results are built from the same variables.
        /// </summary>
        public async Task<TransferResult> TransferAsync(Stream sourceStream, BackupJobContext context, string tenantId, string tenantIdentifier, string deviceId, string deviceFriendlyName, string backupCategory, IProgress<BackupProgressReport>? progress = null)
        {
            long originalTotal = 0;
            // No compression happens here, so this always grows by the same amounts as
            // originalTotal.
            long compressedTotal = 0;
            long uploadedCount = 0;
            var chunkDescriptors = new List<ChunkDescriptor>();
            // A set, so a piece repeated within one stream is recorded once for reference counting
            // while still getting a descriptor for each position.
            var referencedHashes = new HashSet<string>();
            try
            {
                context.CancellationToken.ThrowIfCancellationRequested();


                // The threshold is in MiB: a ChunkThreshold of 50 gives 52,428,800 bytes. A
                // non-seekable stream always takes the single-piece path, because Length is only
                // read after CanSeek is true.
                var shouldUseChunking = context.IsChunkingEnabled && sourceStream.CanSeek && sourceStream.Length >= context.ChunkThreshold * 1024L * 1024L;
                if (!shouldUseChunking)
                {
                    using var ms = new MemoryStream();
                    // Rewinding only when possible means a non-seekable stream is copied from
                    // wherever it currently stands.
                    if (sourceStream.CanSeek)
                        sourceStream.Position = 0;
                    context.CancellationToken.ThrowIfCancellationRequested();
                    await sourceStream.CopyToAsync(ms, context.CancellationToken);
                    context.CancellationToken.ThrowIfCancellationRequested();
                    // The whole stream is held in memory twice here, as the MemoryStream and this
                    // array.
                    var data = ms.ToArray();
                    string hash = CalcHash(data);
                    bool alreadyUploaded = false;
                    // Unlike the chunked path, the existence check runs only when resume is
                    // enabled; otherwise the piece is always uploaded.
                    if (context.EnableResumeUpload)
                    {
                        alreadyUploaded = await _storage.ChunkExistsAsync(tenantId, tenantIdentifier, deviceId, deviceFriendlyName, backupCategory, hash);
                    }
                    if (!alreadyUploaded)
                    {
                        using var uploadStream = new MemoryStream(data);
                        await UploadWithRetryAsync(uploadStream, tenantId, tenantIdentifier, deviceId, deviceFriendlyName, backupCategory, hash, context.CancellationToken, context);
                        // Round-trip check: the stored bytes are read back and hashed in the same
                        // lowercase hex form as CalcHash, so any difference throws and the
                        // transfer fails.
                        await using var verifyStream = await _storage.DownloadChunkAsync(tenantId, tenantIdentifier,
                    deviceId, deviceFriendlyName, backupCategory, hash);
                        using var verifyMs = new MemoryStream();
                        await verifyStream.CopyToAsync(verifyMs);
                        string verifiedHash = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(verifyMs.ToArray())).ToLower();
                        if (verifiedHash != hash)
                            throw new Exception($"🚨 Upload sonrası veri bozuldu: {hash}");
                        uploadedCount++;
                    }
                    // One report at 100 percent, sent whether the piece was uploaded or skipped.
                    progress?.Report(new BackupProgressReport(
                        100,
                        alreadyUploaded ? "Already uploaded (resume)" : "Uploading...",
                        BackupJobStatus.Uploading));
                    chunkDescriptors.Add(new ChunkDescriptor
                    {
                        Hash = hash,
                        Offset = 0,
                        Size = data.Length,
                        WasCompressed = false,
                        WasEncrypted = false
                    });
                    originalTotal += data.Length;
                    compressedTotal += data.Length;
                    referencedHashes.Add(hash);
                }
                else
                {
                    int count = 0;
                    var lastReport = DateTime.UtcNow;
                    // Percent is count divided by this estimate; with an estimate of 4, the third
                    // piece reports 75. A missing estimate falls back to 1.
                    var estimatedChunks = context.EstimatedChunkCount ?? 1;
                    // Caches only hashes that storage reported as existing; a hash uploaded during
                    // this transfer is not added, so its next repeat is checked against storage
                    // again.
                    var seen = new HashSet<string>();
                    await foreach (var chunk in _chunker.ProcessStreamAsync(sourceStream, context.CancellationToken))
                    {
                        context.CancellationToken.ThrowIfCancellationRequested();
                        originalTotal += chunk.Size;
                        string hash = CalcHash(chunk.Data);
                        var alreadyUploaded = false;
                        if (seen.Contains(hash))
                        {
                            alreadyUploaded = true;
                        }
                        else
                        {
                            // Asked on every unseen hash regardless of EnableResumeUpload, so
                            // identical content already in storage is never re-sent.
                            alreadyUploaded = await _storage.ChunkExistsAsync(tenantId,
                            tenantIdentifier,
                            deviceId,
                            deviceFriendlyName,
                            backupCategory,
                            hash);
                            if (alreadyUploaded)
                                seen.Add(hash);
                        }
                        if (!alreadyUploaded)
                        {
                            using var ms = new MemoryStream(chunk.Data);
                            await UploadWithRetryAsync(ms, tenantId, tenantIdentifier, deviceId, deviceFriendlyName, backupCategory, hash, context.CancellationToken, context);
                            await using var verifyStream = await _storage.DownloadChunkAsync(tenantId, tenantIdentifier,
                    deviceId, deviceFriendlyName, backupCategory, hash);
                            using var verifyMs = new MemoryStream();
                            await verifyStream.CopyToAsync(verifyMs);
                            string verifiedHash = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(verifyMs.ToArray())).ToLower();
                            if (verifiedHash != hash)
                                throw new Exception($"🚨 Chunk upload bozuk: {hash}");
                            uploadedCount++;
                        }
                        // Counts every piece, skipped or uploaded, so progress advances even when
                        // nothing is sent.
                        count++;
                        double percent = (double)count / estimatedChunks * 100;
                        // Throttles reports to at most one per 200 ms; pieces in between update
                        // count but report nothing.
                        if ((DateTime.UtcNow - lastReport).TotalMilliseconds >= 200)
                        {
                            lastReport = DateTime.UtcNow;
                            progress?.Report(new BackupProgressReport
                            {
                                Percent = percent,
                                Message = context.IsResume
                                    ? alreadyUploaded ? "Resume (skip chunk)" : "Resume (uploading)"
                                    : "Uploading",
                                Status = BackupJobStatus.Uploading,
                                IsResume = alreadyUploaded,
                            });
                        }
                        chunkDescriptors.Add(new ChunkDescriptor
                        {
                            Hash = hash,
                            Offset = chunk.Offset,
                            Size = chunk.Size,
                            WasCompressed = false,
                            WasEncrypted = false
                        });
                        // Same value as originalTotal's increment, since the chunker output is
                        // stored uncompressed.
                        compressedTotal += chunk.Size;
                        referencedHashes.Add(hash);
                    }
                    // Sent once after the chunker finishes, whether or not the last throttled
                    // report fired.
                    progress?.Report(new BackupProgressReport
                    {
                        Percent = 100,
                        Message = "Completed",
                        Status = BackupJobStatus.Completed
                    });
                }
                // Reference counts change only after every chunk succeeds. referencedHashes is a
                // set, so each distinct hash gains exactly one reference per transfer, whether it
                // was uploaded or skipped.
                UpdateChunkReferences(referencedHashes, tenantId, deviceId);
                // Descriptors are sorted by offset so a restore can reassemble them in stream
                // order.
                return new TransferResult
                {
                    Chunks = chunkDescriptors.OrderBy(x => x.Offset).ToList(),
                    TotalOriginalSize = originalTotal,
                    TotalCompressedSize = compressedTotal,
                    TotalChunks = chunkDescriptors.Count,
                    NewChunksUploaded = (int)uploadedCount,
                    IsSuccess = true
                };
            }
            catch (Exception ex)
            {
                // Reference counts are untouched here because the exception skips
                // UpdateChunkReferences, but pieces already uploaded stay in storage.
                return new TransferResult
                {
                    Chunks = chunkDescriptors.OrderBy(x => x.Offset).ToList(),
                    TotalOriginalSize = originalTotal,
                    TotalCompressedSize = compressedTotal,
                    TotalChunks = chunkDescriptors.Count,
                    NewChunksUploaded = (int)uploadedCount,
                    IsSuccess = false,
                    ErrorMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Tries the upload until one attempt returns, rethrowing the last failure so TransferAsync
        /// turns it into a failed result.
        /// </summary>
        private async Task UploadWithRetryAsync(Stream stream,
            string tenantId,
            string tenantIdentifier,
            string deviceId, string deviceFriendlyName,
            string backupCategory,
            string hash, CancellationToken token,
            BackupJobContext context)
        {
            // With auto retry, RetryCount 3 and RetryDelaySeconds 2, up to three uploads run with
            // 2000 ms waits between them. With a RetryCount of zero or less, the loop body never
            // runs and the method returns without uploading.
            int maxRetries = context.EnableAutoRetry
    ? context.RetryCount
    : 1;
            for (int attempt = 0; attempt < maxRetries; attempt++)
            {
                token.ThrowIfCancellationRequested();
                try
                {
                    // Rewinds before each attempt so a retry sends the full buffer rather than
                    // what a failed attempt left unread.
                    if (stream.CanSeek)
                        stream.Position = 0;
                    await _storage.UploadChunkAsync(tenantId, tenantIdentifier,
                        deviceId, deviceFriendlyName, backupCategory, hash, stream);
                    return;
                }
                catch
                {
                    // The exception is swallowed on earlier attempts and only the final one
                    // propagates.
                    if (attempt == maxRetries - 1)
                        throw;
                    // The wait observes the token, so cancellation during a delay ends the
                    // transfer at once.
                    await Task.Delay(context.RetryDelaySeconds * 1000, token);
                }
            }
        }

        /// <summary>
        /// Adds one reference per hash: an existing record is incremented in place and keeps its
        /// original tenant and device, while a new hash gets a record with a count of one under the
        /// current tenant and device.
        /// </summary>
        private void UpdateChunkReferences(IEnumerable<string> hashes, string tenantId, string deviceId)
        {
            var collection = _localDbContext.ChunkReferences;
            foreach (var hash in hashes)
            {
                // The hash itself is the record's id, so records are shared across tenants and
                // devices for the same content.
                var existing = collection.FindById(hash);
                if (existing != null)
                {
                    existing.ReferenceCount++;
                    collection.Update(existing);
                }
                else
                {
                    collection.Insert(new ChunkReference
                    {
                        Hash = hash,
                        TenantId = tenantId,
                        DeviceId = deviceId,
                        ReferenceCount = 1
                    });
                }
            }
        }

        /// <summary>
        /// Returns 64 lowercase hex characters, the same form the verification steps compute, so
        /// the string comparisons there match.
        /// </summary>
        private string CalcHash(byte[] data)
        {
            using var sha = System.Security.Cryptography.SHA256.Create();
            byte[] hashBytes = sha.ComputeHash(data);
            return Convert.ToHexString(hashBytes).ToLower();
        }
    }
}
