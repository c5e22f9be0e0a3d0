using System;

namespace EvvaTix.SaaS.Shared.Interfaces;

/// <summary>
/// Oturum açmış kullanıcının kimlik ve kiracı bilgilerine erişim sağlayan servis sözleşmesi.
/// </summary>
public interface ICurrentUserService
{
    /// <summary>
    /// Oturum açmış kullanıcının tekil kimliği (JWT Token içindeki UserId).
    /// </summary>
    Guid? UserId { get; }

    /// <summary>
    /// Oturum açmış kullanıcının bağlı olduğu kiracının (Tenant) kimliği.
    /// </summary>
    Guid? TenantId { get; }

    /// <summary>
    /// Kullanıcının sistemde bir oturum açıp açmadığı (Authenticated) bilgisi.
    /// </summary>
    bool IsAuthenticated { get; }

    /// <summary>
    /// Kullanıcının e-posta adresi.
    /// </summary>
    string? UserEmail { get; }

    /// <summary>
    /// Kullanıcının belirtilen role sahip olup olmadığını kontrol eder.
    /// </summary>
    bool IsInRole(string roleName);
}
