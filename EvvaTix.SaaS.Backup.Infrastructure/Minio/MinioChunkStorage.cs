/*
 * Adapts the IChunkStorage contract onto a MinioUploader by forwarding each call to one of the
 * uploader's object operations. Every method invokes the factory delegate anew, so an uploader
 * replaced between calls is used from the next call on. The uploader builds object keys from
 * tenant id, device id, backup type and hash.
 */
using Amazon.S3.Model;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace EvvaTix.SaaS.Backup.Infrastructure.Minio
{
    public class MinioChunkStorage : IChunkStorage
    {
        /// <summary>
        /// Invoked on every operation and never cached, so each call gets whatever uploader the
        /// delegate returns at that moment.
        /// </summary>
        private readonly Func<MinioUploader> _uploaderFactory;

        /// <summary>
        /// Wraps a fixed uploader in a delegate that always returns the same instance, so the rest
        /// of the class keeps a single code path.
        /// </summary>
        public MinioChunkStorage(MinioUploader uploader) : this(() => uploader) { }

        /// <summary>
        /// The uploader is asked for at each call, so it can follow settings that change while the
        /// program runs.
        /// </summary>
        public MinioChunkStorage(Func<MinioUploader> uploaderFactory)
        {
            _uploaderFactory = uploaderFactory;
        }

        /// <summary>
        /// Existence is checked with a metadata lookup on the exact key, and a not-found answer
        /// becomes false.
        /// </summary>
        public Task<bool> ChunkExistsAsync(string tenantId, string tenantIdentifier, string deviceId, string deviceFriendlyName, string backupType, string chunkHash)
        {
            return _uploaderFactory().ObjectExistsAsync(
                tenantId,
                deviceId,
                backupType,
                chunkHash);
        }

        public Task UploadChunkAsync(string tenantId, string tenantIdentifier, string deviceId, string deviceFriendlyName, string backupType, string chunkHash, Stream data)
        {
            return _uploaderFactory().UploadChunkAsync(
                tenantId,
                deviceId,
                backupType,
                chunkHash,
                data);
        }

        public Task<Stream> DownloadChunkAsync(string tenantId, string tenantIdentifier, string deviceId, string deviceFriendlyName, string backupType, string chunkHash)
        {
            return _uploaderFactory().DownloadChunkAsync(
                tenantId,
                deviceId,
                backupType,
                chunkHash);
        }

        public Task DeleteChunkAsync(string tenantId, string tenantIdentifier, string deviceId, string deviceFriendlyName, string backupType, string chunkHash)
        {
            return _uploaderFactory().DeleteChunkAsync(
                tenantId,
                deviceId,
                backupType,
                chunkHash);
        }

        public Task<long> GetChunkSizeAsync(string tenantId, string tenantIdentifier, string deviceId, string deviceFriendlyName, string backupType, string chunkHash)
        {
            return _uploaderFactory().GetObjectSizeAsync(
                tenantId,
                deviceId,
                backupType,
                chunkHash);
        }

        public Task<IEnumerable<string>> ListChunksAsync(string tenantId, string tenantIdentifier, string deviceId, string deviceFriendlyName, string backupType)
        {
            return _uploaderFactory().ListObjectsAsync(
                tenantId,
                deviceId,
                backupType);
        }

        /// <summary>
        /// Searches by hash alone, whatever the tenant or device, through the uploader's
        /// bucket-wide lookup.
        /// </summary>
        public Task<bool> ChunkExistsByHashAsync(string chunkHash)
        {
            return _uploaderFactory().ObjectExistsByHashAsync(chunkHash);
        }

        /// <summary>
        /// Hashes are deleted one at a time, each awaited before the next, and the factory is asked
        /// for an uploader on every iteration. A failing delete stops the loop and leaves the later
        /// hashes in place. An empty sequence makes no calls.
        /// </summary>
        public async Task DeleteChunksAsync(string tenantId, string tenantIdentifier, string deviceId, string deviceFriendlyName, string backupType, IEnumerable<string> chunkHashes)
        {
            foreach (var hash in chunkHashes)
            {
                await _uploaderFactory().DeleteChunkAsync(
                    tenantId,
                    deviceId,
                    backupType,
                    hash);
            }
        }
    }
}
