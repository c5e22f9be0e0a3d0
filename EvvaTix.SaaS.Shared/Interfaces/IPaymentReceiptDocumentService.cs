using EvvaTix.SaaS.Shared.DTOs.Finance;
using EvvaTix.SaaS.Shared.DTOs.Supports;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface IPaymentReceiptDocumentService
{
    /// <summary>
    /// Ödeme makbuz belgesini güvenli şekilde yükler (Max Storage, Magic Bytes, UUID kontrolleriyle).
    /// </summary>
    Task<StorageOperationResult> UploadReceiptDocumentAsync(Guid receiptId, string receiptNo, string tenantName, Stream fileStream, string fileName, string contentType, Guid userId);

    /// <summary>
    /// Belirli bir tahsilat kaydına ait ekli tüm belgeleri listeler.
    /// </summary>
    Task<List<PaymentReceiptDocumentListDto>> GetDocumentsByReceiptIdAsync(Guid receiptId);

    /// <summary>
    /// Dosya indirme için pre-signed imzalı güvenli URL üretir ve indirme sayacını artırır.
    /// </summary>
    Task<string> GetDownloadUrlAsync(Guid documentId);

    /// <summary>
    /// Belgeyi sunucudan ve tablodan siler (Silme sonrası depolama kotasını otomatik geri iade eder).
    /// </summary>
    Task<bool> DeleteDocumentAsync(Guid documentId);

    /// <summary>
    /// Belirlenen tarih aralığındaki tüm makbuz belgelerini listeler.
    /// </summary>
    Task<List<PaymentReceiptDocumentListDto>> GetAllDocumentsAsync(DateTime? startDate = null, DateTime? endDate = null);
}
