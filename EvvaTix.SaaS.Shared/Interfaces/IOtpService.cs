using EvvaTix.SaaS.Shared.Enums;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface IOtpService
{
    /// <summary>
    /// A code is scoped to email and purpose; tenantId may be null.
    /// </summary>
    Task SendOtpCodeAsync(string email, Guid? tenantId, NotificationPurpose purpose);

    /// <summary>
    /// Returns null when no active code exists.
    /// </summary>
    Task<string?> GetLatestActiveCodeAsync(string email, NotificationPurpose purpose);

    /// <summary>
    /// Email ve Purpose üzerinden gelen kodu doğrular.
    /// </summary>
    Task<bool> VerifyOtpAsync(string email, string code, NotificationPurpose purpose);
}
