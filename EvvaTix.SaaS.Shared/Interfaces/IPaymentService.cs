using EvvaTix.SaaS.Shared.DTOs.Payments;

namespace EvvaTix.SaaS.Shared.Interfaces;

/// <summary>
/// Payment session creation and callback signature validation for PayTR.
/// </summary>
public interface IPaymentService
{
    /// <summary>
    /// PayTR için yeni bir ödeme oturumu başlatır ve iFrame linkini döner.
    /// </summary>
    Task<string> CreatePaymentSessionAsync(CreatePaymentMessageDto request, string baseUri);

    /// <summary>
    /// PayTR geri dönüş (callback) paketini imzalarına göre doğrular.
    /// </summary>
    Task<bool> ValidateCallbackAsync(PayTRCallbackDto callback);
}
