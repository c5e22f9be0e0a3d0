/*
 * Immutable record holding a host user's id, user name, email, full name, role and active flag.
 */
using EvvaTix.SaaS.Shared.Attributes;

namespace EvvaTix.SaaS.Shared.DTOs.SaaS;

/// <summary>
/// Id has no ViewInReport attribute, and IsActive alone passes a third false argument.
/// </summary>
public record HostUserDto(
    Guid Id,
    [property: ViewInReport("Kullanıcı Adı", 1)] string UserName,
    [property: ViewInReport("E-Posta", 2)] string Email,
    [property: ViewInReport("Ad Soyad", 3)] string? FullName,
    [property: ViewInReport("Rol", 4)] string? RoleName,
    [property: ViewInReport("Durum", 5, false)] bool IsActive
);
