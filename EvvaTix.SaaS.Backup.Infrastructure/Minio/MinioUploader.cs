/*
 * Stores, reads, sizes, lists and deletes backup chunks as objects in one S3-compatible bucket
 * through the AWS SDK client built in the constructor. Every per-chunk method derives its key
 * through BuildObjectKey, and ListObjectsAsync lists the same prefix and strips it to get hashes
 * back. The client and bucket name stay fixed for the life of the instance.
 */
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace EvvaTix.SaaS.Backup.Infrastructure.Minio
{
    public class MinioUploader
    {
        private readonly IAmazonS3 _s3Client;
        private readonly string _bucketName;

        public MinioUploader(
            string accessKey,
            string secretKey,
            string serviceUrl,
            string bucketName)
        {
            // Path-style addressing puts the bucket in the URL path, not the host name, which
            // suits an S3-compatible server reached at a plain service URL. A fixed authentication
            // region is set because request signing needs one.
            var config = new AmazonS3Config
            {
                ServiceURL = serviceUrl,
                ForcePathStyle = true,

                AuthenticationRegion = "us-east-1"
            };

            var credentials = new BasicAWSCredentials(accessKey, secretKey);

            _s3Client = new AmazonS3Client(credentials, config);

            _bucketName = bucketName;
        }

        /// <summary>
        /// Example: tenant t1, device d7, type full and hash ab12 give t1/d7/full/chunks/ab12. No
        /// part is escaped, so a slash inside any argument adds a level to the key.
        /// </summary>
        private static string BuildObjectKey(
            string tenantId,
            string deviceId,
            string backupType,
            string chunkHash)
        {
            return $"{tenantId}/{deviceId}/{backupType}/chunks/{chunkHash}";
        }

        public async Task UploadChunkAsync(
            string tenantId,
            string deviceId,
            string backupType,
            string chunkHash,
            Stream stream)
        {
            // Seekable streams are rewound so that a stream already read is uploaded from its
            // start. A non-seekable stream is sent from its current position.
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            // 🚀 Yeni structure:
            // TENANT/DEVICE/BACKUPTYPE/chunks/HASH
            var key = BuildObjectKey(
                tenantId,
                deviceId,
                backupType,
                chunkHash);

            // AutoCloseStream is false, so the stream stays open after the upload and the caller
            // keeps the job of disposing it.
            await _s3Client.PutObjectAsync(
                new PutObjectRequest
                {
                    BucketName = _bucketName,
                    Key = key,
                    InputStream = stream,
                    ContentType = "application/octet-stream",
                    AutoCloseStream = false
                });
        }

        public async Task<bool> ObjectExistsAsync(
            string tenantId,
            string deviceId,
            string backupType,
            string chunkHash)
        {
            var key = BuildObjectKey(
                tenantId,
                deviceId,
                backupType,
                chunkHash);

            // A metadata request answers the question without downloading the body. Only a 404
            // maps to false, and any other S3 error propagates.
            try
            {
                await _s3Client.GetObjectMetadataAsync(
                    _bucketName,
                    key);

                return true;
            }
            catch (AmazonS3Exception ex)
                when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                return false;
            }
        }

        public async Task<Stream> DownloadChunkAsync(
            string tenantId,
            string deviceId,
            string backupType,
            string chunkHash)
        {
            var key = BuildObjectKey(
                tenantId,
                deviceId,
                backupType,
                chunkHash);

            var response = await _s3Client.GetObjectAsync(
                _bucketName,
                key);

            // The caller receives the live response stream and must dispose it.
            return response.ResponseStream;
        }

        public async Task DeleteChunkAsync(
            string tenantId,
            string deviceId,
            string backupType,
            string chunkHash)
        {
            var key = BuildObjectKey(
                tenantId,
                deviceId,
                backupType,
                chunkHash);

            await _s3Client.DeleteObjectAsync(
                new DeleteObjectRequest
                {
                    BucketName = _bucketName,
                    Key = key
                });
        }

        public async Task<long> GetObjectSizeAsync(
            string tenantId,
            string deviceId,
            string backupType,
            string chunkHash)
        {
            // Structure:
            // TENANT/DEVICE/BACKUPTYPE/chunks/HASH
            var key = BuildObjectKey(
                tenantId,
                deviceId,
                backupType,
                chunkHash);

            var response = await _s3Client.GetObjectMetadataAsync(
                new GetObjectMetadataRequest
                {
                    BucketName = _bucketName,
                    Key = key
                });

            // The size is the Content-Length of the metadata response. A missing object raises an
            // AmazonS3Exception instead of returning zero.
            return response.ContentLength;
        }

        public async Task<bool> ObjectExistsByHashAsync(string chunkHash)
        {
            // One ListObjectsV2 call is made over the bucket with no prefix. The result is true
            // when any returned key ends with the hash, whichever tenant or device it sits under.
            // A null object list gives false.
            var request = new ListObjectsV2Request
            {
                BucketName = _bucketName,
            };

            var response = await _s3Client.ListObjectsV2Async(request);

            return response.S3Objects?
                .Any(o =>
                    o.Key != null &&
                    o.Key.EndsWith(chunkHash)) == true;
        }

        public async Task<IEnumerable<string>> ListObjectsAsync(
            string tenantId,
            string deviceId,
            string backupType)
        {
            // Tenant + Device + Backup tipi için prefix
            var prefix =
                $"{tenantId}/{deviceId}/{backupType}/chunks/";

            var request = new ListObjectsV2Request
            {
                BucketName = _bucketName,
                Prefix = prefix
            };

            var results = new List<string>();

            ListObjectsV2Response response;

            // Pagination destekli okuma
            do
            {
                // Each round fetches one page. The response's continuation token is set on the
                // same request before the next round, and the loop stops once IsTruncated is not
                // true.
                response = await _s3Client.ListObjectsV2Async(request);

                foreach (var obj in response.S3Objects ?? new List<S3Object>())
                {
                    // Prefix kısmını çıkararak sadece hash değerini al
                    if (obj.Key != null)
                    {
                        // Prefix'i manuel olarak kaldır
                        var hash = obj.Key.Replace(prefix, "");
                        // Replace removes the prefix wherever it occurs, so t1/d7/full/chunks/ab12
                        // becomes ab12. A key nested deeper keeps its remaining segments, for
                        // example x/ab12.
                        results.Add(hash);
                    }
                }

                request.ContinuationToken =
                    response.NextContinuationToken;

            } while (response.IsTruncated == true);

            return results;
        }
    }
}
