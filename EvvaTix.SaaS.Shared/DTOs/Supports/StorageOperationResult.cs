using EvvaTix.SaaS.Shared.Extensions;
using EvvaTix.SaaS.Shared.Models;

namespace EvvaTix.SaaS.Shared.DTOs.Supports
{
    /// <summary>
    /// Minio Sonuç nesnesi
    /// </summary>
    public record StorageOperationResult
    {
        /// <summary>
        /// İşlem başarılı mı?
        /// </summary>
        public bool IsSuccess { get; init; }

        /// <summary>
        /// Sonuç mesajı (başarı durumunda)
        /// </summary>
        public string? Message { get; init; }

        /// <summary>
        /// Hata mesajı (başarısızlık durumunda)
        /// </summary>
        public string? ErrorMessage { get; init; }

        /// <summary>
        /// Storage key (Minio'daki benzersiz anahtar)
        /// </summary>
        public string StorageKey { get; init; } = string.Empty;

        /// <summary>
        /// Bucket adı
        /// </summary>
        public string? BucketName { get; init; }

        /// <summary>
        /// Dosya hash'i (checksum)
        /// </summary>
        public string Checksum { get; init; } = string.Empty;

        /// <summary>
        /// Dosya boyutu
        /// </summary>
        public long? FileSize { get; init; }

        /// <summary>
        /// ETag (Minio versiyonlama için)
        /// </summary>
        public string? ETag { get; init; }

        /// <summary>
        /// Version ID (Minio)
        /// </summary>
        public string? VersionId { get; init; }

        /// <summary>
        /// İçerik tipi (MIME type)
        /// </summary>
        public string ContentType { get; init; } = string.Empty;

        /// <summary>
        /// Dosya adı
        /// </summary>
        public string FileName { get; init; } = string.Empty;

        /// <summary>
        /// Dosya uzantısı
        /// </summary>
        public string Extension { get; init; } = string.Empty;

        /// <summary>
        /// Hash doğrulama başarılı mı?
        /// </summary>
        public bool IntegrityVerified { get; init; }
    }

}
