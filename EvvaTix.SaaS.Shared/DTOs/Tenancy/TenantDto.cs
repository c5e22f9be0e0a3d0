/*
 * Carries one tenant's settings and its related names as a mutable record, with get/set properties
 * and no logic of its own. Some properties carry a ViewInReport attribute with a label and an
 * order number; the rest carry none.
 */
using EvvaTix.SaaS.Shared.Attributes;
using EvvaTix.SaaS.Shared.Enums;

namespace EvvaTix.SaaS.Shared.DTOs.Tenancy;

public record TenantDto
{
    public Guid Id { get; set; }

    [ViewInReport("Müşteri Adı", order: 1)]
    public string Name { get; set; } = string.Empty;

    [ViewInReport("Sistem Kimliği", order: 2)]
    public string Identifier { get; set; } = string.Empty;

    [ViewInReport("Tür", order: 3)]
    public TenantType TenantType { get; set; }

    [ViewInReport("Durum", order: 4)]
    public bool IsActive { get; set; }

    /// <summary>
    /// Neither of these two properties carries the attribute. The external settings are held as a
    /// raw JSON string, not a typed object.
    /// </summary>
    public AuthMethod PreferredAuthMethod { get; set; }
    public string? ExternalAuthSettingsJson { get; set; }

    [ViewInReport("Güçlü Şifre", order: 11)]
    public bool EnforceStrongPassword { get; set; }

    [ViewInReport("Min Şifre Uzunluğu", order: 12)]
    public int MinPasswordLength { get; set; }

    [ViewInReport("Şifre Ömrü (Gün)", order: 13)]
    public int PasswordExpiryDays { get; set; }

    /// <summary>
    /// An instance built without these setters keeps 60 and 14 days, not 0.
    /// </summary>
    [ViewInReport("Dosya Saklama (Gün)", order: 14)]
    public int DefaultFileRetentionDays { get; set; } = 60;

    [ViewInReport("Veritabanı Saklama (Gün)", order: 15)]
    public int DefaultDatabaseRetentionDays { get; set; } = 14;

    /// <summary>
    /// Among the authorized person's fields, only the name carries the attribute.
    /// </summary>
    [ViewInReport("Yetkili", order: 16)]
    public string? AuthorizedPersonName { get; set; }
    public string? AuthorizedPersonPhone { get; set; }
    public string? AuthorizedPersonEmail { get; set; }
    public bool NotifyViaEmail { get; set; }
    public bool NotifyViaSms { get; set; }
    public bool NotifyViaWhatsApp { get; set; }
    public NotificationMethod NotificationPreference { get; set; }
    public string? BillingTitle { get; set; }
    public string? BillingAddress { get; set; }
    public string? TaxNumber { get; set; }
    public string? TaxOffice { get; set; }
    public string? CorporateEmail { get; set; }
    public Guid ApiKey { get; set; }
    public Guid? RegionId { get; set; }

    [ViewInReport("Bölge", order: 17)]
    public string? RegionName { get; set; }
    public Guid? DefaultStorageServerId { get; set; }

    [ViewInReport("Varsayılam Depolama Sunucusu", order: 18)]
    public string? DefaultStorageServerName { get; set; }
    public bool HasAnySubscription { get; set; }
    public Guid? ResellerId { get; set; }

    /// <summary>
    /// Order 10 is declared last but still ranks before 11, since the number comes from the
    /// attribute and not from declaration position. Orders 5 to 9 are unused.
    /// </summary>
    [ViewInReport("Bayi", order: 10)]
    public string? ResellerName { get; set; }
}
