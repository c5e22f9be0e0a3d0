/*
 * Declares chunk storage keyed by chunk hash: existence checks, upload from a stream, download as
 * a stream, size lookup, listing, and single or batch deletion. Every member except
 * ChunkExistsByHashAsync takes the same scope before the hash: tenant id and identifier, device id
 * and friendly name, and backup type.
 */
namespace EvvaTix.SaaS.Backup.Agent.Core.Abstractions;

public interface IChunkStorage
{
    Task<bool> ChunkExistsAsync(string tenantId, string tenantIdentifier, string deviceId, string deviceFriendlyName, string backupType, string chunkHash);

    Task UploadChunkAsync(string tenantId, string tenantIdentifier, string deviceId, string deviceFriendlyName, string backupType, string chunkHash, Stream data);

    Task<Stream> DownloadChunkAsync(string tenantId, string tenantIdentifier, string deviceId, string deviceFriendlyName, string backupType, string chunkHash);

    Task DeleteChunkAsync(string tenantId, string tenantIdentifier, string deviceId, string deviceFriendlyName, string backupType, string chunkHash);

    Task<long> GetChunkSizeAsync(string tenantId, string tenantIdentifier, string deviceId, string deviceFriendlyName, string backupType, string chunkHash);

    /// <summary>
    /// Checks a hash without any tenant, device or backup type scope, unlike ChunkExistsAsync.
    /// </summary>
    Task<bool> ChunkExistsByHashAsync(string chunkHash);

    // Tenant içindeki tüm chunk'ları listele
    Task<IEnumerable<string>> ListChunksAsync(string tenantId, string tenantIdentifier, string deviceId, string deviceFriendlyName, string backupType);

    /// <summary>
    /// Batch form of DeleteChunkAsync, covering many hashes within one scope.
    /// </summary>
    Task DeleteChunksAsync(string tenantId, string tenantIdentifier, string deviceId, string deviceFriendlyName, string backupType, IEnumerable<string> chunkHashes);
}
