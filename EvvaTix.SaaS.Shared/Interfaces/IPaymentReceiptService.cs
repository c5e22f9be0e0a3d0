using EvvaTix.SaaS.Shared.DTOs.Finance;
using EvvaTix.SaaS.Shared.DTOs.Tenancy;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface IPaymentReceiptService
{
    /// <summary>
    /// Tüm ödeme tahsilatlarını listeler (Tenant veya Tüm sistem bazlı).
    /// </summary>
    Task<List<PaymentReceiptListDto>> GetAllAsync(Guid? tenantId = null);

    /// <summary>
    /// Fetch one receipt by id as a list dto.
    /// </summary>
    Task<PaymentReceiptListDto> GetByIdAsync(Guid id);

    /// <summary>
    /// Yeni bir ödeme tahsilatı oluşturur (Taslak veya Direkt Onaylı).
    /// </summary>
    Task<bool> CreateAsync(PaymentReceiptDto dto);

    /// <summary>
    /// Taslak (Draft) durumundaki bir tahsilat kaydını günceller.
    /// </summary>
    Task<bool> UpdateAsync(PaymentReceiptDto dto);

    /// <summary>
    /// Taslak durumundaki bir makbuzu sistemden siler.
    /// </summary>
    Task<bool> DeleteAsync(Guid id);

    /// <summary>
    /// Tahsilat belgesinin resmi PDF çıktısını (byte[]) oluşturur.
    /// </summary>
    Task<(byte[] Content, string FileName)> GetPaymentReceiptPdfAsync(Guid paymentId);

    /// <summary>
    /// Bekleyen makbuzu onaylar ve Tenant'ın finansal bakiyesine otomatik yansıtır.
    /// </summary>
    Task<bool> ApproveAsync(Guid id, Guid userId, string? note = null);

    /// <summary>
    /// Bekleyen makbuzu reddeder.
    /// </summary>
    Task<bool> RejectAsync(Guid id, Guid userId, string reason);

    /// <summary>
    /// Onaylanmış makbuzu iptal eder ve Tenant bakiyesini ters kayıtlarla düzenler.
    /// </summary>
    Task<bool> CancelAsync(Guid id, Guid userId, string? note = null);

    /// <summary>
    /// Tahsilat makbuzuna ekli tüm belgeleri tek bir zip dosyasında paketler.
    /// </summary>
    Task<(byte[] Content, string FileName)> GetZipAttachmentsAsync(Guid receiptId);
}
