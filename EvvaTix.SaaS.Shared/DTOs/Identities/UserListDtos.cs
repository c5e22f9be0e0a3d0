namespace EvvaTix.SaaS.Shared.DTOs.Identities;

using EvvaTix.SaaS.Shared.Attributes;

// Reseller sekmesi — bayi kullanıcıları
public record ResellerUserListDto(
    Guid Id,
    Guid ResellerId,
    [property: ViewInReport("Bayi", 0)] string ResellerName,
    [property: ViewInReport("Ad Soyad", 1)] string FullName,
    [property: ViewInReport("Kullanıcı Adı", 2)] string UserName,
    [property: ViewInReport("E-Posta", 2)] string? Email,
    [property: ViewInReport("E-Posta Onay", 3)] bool EmailConfirmed,
    [property: ViewInReport("Bayi Yöneticisi mi?", 4)] bool IsResellerAdmin,
    [property: ViewInReport("Durum", 5)] bool IsActive,
    [property: ViewInReport("Kimlik Kaynağı", 6)] string AuthSource,
    [property: ViewInReport("Son Giriş", 7)] DateTime? LastLoginDate,
    [property: ViewInReport("Kayıt Tarihi", 8)] DateTime CreatedAt
);

// Tenant seçimi için lookup
public record TenantLookupDto(Guid Id, string Name);

// Tenant sekmesi — şirket kullanıcıları
public record TenantUserListDto(
    Guid Id,
    Guid TenantId,
    [property: ViewInReport("Şirket", 0)] string TenantName,
    [property: ViewInReport("Ad Soyad", 1)] string FullName,
    [property: ViewInReport("Kullanıcı Adı", 2)] string UserName,
    [property: ViewInReport("E-Posta", 3)] string? Email,
    [property: ViewInReport("E-Posta Onay", 4)] bool EmailConfirmed,
    [property: ViewInReport("Yönetici mi?", 5)] bool IsTenantAdmin,
    [property: ViewInReport("Durum", 6)] bool IsActive,
    [property: ViewInReport("Kimlik Kaynağı", 7)] string AuthSource,
    [property: ViewInReport("Cihaz Sayısı", 8)] int DeviceCount,
    [property: ViewInReport("Son Giriş", 9)] DateTime? LastLoginDate,
    [property: ViewInReport("Kayıt Tarihi", 10)] DateTime CreatedAt
);
