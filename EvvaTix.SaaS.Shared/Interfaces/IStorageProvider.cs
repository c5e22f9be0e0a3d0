/*
 * Abstracts one storage backend, identified by ProviderType, behind asynchronous object and bucket
 * operations. Each method takes the endpoint url, access key, secret key and bucket name as
 * arguments, so callers supply the connection details on every call. Object methods also take a
 * key, and bucket methods act on the named bucket.
 */
using EvvaTix.SaaS.Shared.DTOs.Supports;
using EvvaTix.SaaS.Shared.Enums;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface IStorageProvider
{
    StorageProvider ProviderType { get; }

    Task<string> UploadStreamAsync(string url, string accessKey, string secretKey, string bucketName, Stream stream, string key, string contentType);
    /// <summary>
    /// Both URL generators default expirationMinutes to 15 and return a string. Unlike
    /// UploadStreamAsync, they take no stream.
    /// </summary>
    Task<string> GenerateUploadUrlAsync(string url, string accessKey, string secretKey, string bucketName, string key, int expirationMinutes = 15);
    Task<string> GenerateDownloadUrlAsync(string url, string accessKey, string secretKey, string bucketName, string key, int expirationMinutes = 15);
    Task<Stream> DownloadStreamAsync(string url, string accessKey, string secretKey, string bucketName, string key);
    Task<bool> DeleteAsync(string url, string accessKey, string secretKey, string bucketName, string key);
    /// <summary>
    /// The result is nullable, so callers must handle a null StorageObjectMetadata.
    /// </summary>
    Task<StorageObjectMetadata?> GetObjectMetadataAsync(string url, string accessKey, string secretKey, string bucketName, string key);
    Task EnsureBucketExistsAsync(string url, string accessKey, string secretKey, string bucketName);
    Task CreateBucketPhysicalAsync(string url, string accessKey, string secretKey, string bucketName);
    /// <summary>
    /// forceDelete has no default, so every caller must choose it explicitly.
    /// </summary>
    Task<bool> DeleteBucketAsync(string url, string accessKey, string secretKey, string bucketName, bool forceDelete);
    Task<bool> CheckConnectionAndBucketAsync(string url, string accessKey, string secretKey, string bucketName);
    /// <summary>
    /// This upload overload adds a checksumSha256 string after contentType. Its other arguments
    /// match the first UploadStreamAsync.
    /// </summary>
    Task<string> UploadStreamAsync(string url, string accessKey, string secretKey, string bucketName, Stream stream, string key, string contentType, string checksumSha256);
}
