/*
 * Checks that a stored chunk can still be read back and that its restored content hashes to the
 * value it was downloaded by. The downloaded stream goes through the crypto manager's
 * CreateDecryptStream and then the compressor's GZip decompression, each only when that dependency
 * is set. The SHA-256 of the result is then compared with the given hash, and any exception counts
 * as a failed check.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Engine;
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;
using EvvaTix.SaaS.Backup.Shared.Enums; 
using EvvaTix.SaaS.Backup.Shared.Models; 
using LiteDB;
using System.Security.Cryptography;

namespace EvvaTix.SaaS.Backup.Agent.Core.Integrity
{
    /// <summary>
    /// Chunk'ların depodan okunabildiğini ve içerik bütünlüğünü (hash) denetler.
    /// </summary>
    public class FileIntegrityScanner
    {
        private readonly IChunkStorage _storage;
        private readonly CompressionManager _compressor;
        private readonly CryptoManager _crypto;

        public FileIntegrityScanner(IChunkStorage storage, CompressionManager compressor, CryptoManager crypto)
        {
            _storage = storage;
            _compressor = compressor;
            _crypto = crypto;
        }

        /// <summary>
        /// Returns true only when the uppercase hex string from Convert.ToHexString equals hash
        /// ignoring case; a missing chunk or any decode error returns false instead of throwing.
        /// </summary>
        public async Task<bool> VerifyChunkAsync(string tenantId, string tenantIdentifier, string deviceId, string deviceFriendlyName, string backupType, string hash)
        {
            try
            {
                await using var rawStream = await _storage.DownloadChunkAsync(tenantId, tenantIdentifier, deviceId, deviceFriendlyName, backupType, hash);

                Stream processingStream = rawStream;

                if (_crypto != null)
                    processingStream = _crypto.CreateDecryptStream(processingStream);

                if (_compressor != null)
                    processingStream = _compressor.CreateDecompressStream(processingStream);

                using var sha256 = SHA256.Create();

                var actualHash = Convert.ToHexString(
                    await sha256.ComputeHashAsync(processingStream)
                );

                return actualHash.Equals(hash, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }
    }
}
