/*
 * Immutable, flat row model of one reseller, holding identity, status, contact, notification
 * flags, billing details, balance and region. Every property carries ViewInReport, whose first
 * argument is a header label and where IsVisible = false marks the property hidden; every tag here
 * passes the same 999.
 */
using EvvaTix.SaaS.Shared.Enums;
using EvvaTix.SaaS.Shared.Attributes;

namespace EvvaTix.SaaS.Shared.DTOs.Resellers;

public record ResellerListDto
{
    /// <summary>
    /// Id is hidden with an empty label, like RegionId at the end of the record.
    /// </summary>
    [ViewInReport("", 999, IsVisible = false)]
    public Guid Id { get; init; }

    /// <summary>
    /// Non-nullable strings start as string.Empty, so a row built without them holds an empty
    /// string, not null.
    /// </summary>
    [ViewInReport("Bayi Adı", 999)]
    public string Name { get; init; } = string.Empty;

    [ViewInReport("Bayi Kodu", 999)]
    public string ResellerCode { get; init; } = string.Empty;

    [ViewInReport("Durum", 999)]
    public bool IsActive { get; init; }

    [ViewInReport("Model", 999)]
    public ResellerModelType ModelType { get; init; }

    // Details
    [ViewInReport("Yetkili", 999)]
    public string AuthorizedPersonName { get; init; } = string.Empty;
    
    [ViewInReport("E-Posta", 999)]
    public string AuthorizedPersonEmail { get; init; } = string.Empty;
    
    [ViewInReport("Telefon", 999)]
    public string AuthorizedPersonPhone { get; init; } = string.Empty;
    
    [ViewInReport("E-Posta Bildirimi", 999, IsVisible = false)]
    public bool NotifyViaEmail { get; init; }
    
    [ViewInReport("SMS Bildirimi", 999, IsVisible = false)]
    public bool NotifyViaSms { get; init; }
    
    [ViewInReport("WhatsApp Bildirimi", 999, IsVisible = false)]
    public bool NotifyViaWhatsApp { get; init; }

    // Billing Info
    [ViewInReport("Fatura Unvanı", 999, IsVisible = false)]
    public string? BillingTitle { get; init; }
    
    /// <summary>
    /// Billing fields are nullable with no default, so unset values stay null, unlike the contact
    /// strings above.
    /// </summary>
    [ViewInReport("Fatura Adresi", 999, IsVisible = false)]
    public string? BillingAddress { get; init; }
    
    [ViewInReport("Kurumsal E-Posta", 999, IsVisible = false)]
    public string? CorporateEmail { get; init; }
    
    [ViewInReport("Vergi Numarası", 999, IsVisible = false)]
    public string? TaxNumber { get; init; }
    
    [ViewInReport("Vergi Dairesi", 999, IsVisible = false)]
    public string? TaxOffice { get; init; }

    [ViewInReport("Bakiye", 999)]
    public decimal Balance { get; init; }

    /// <summary>
    /// Holds "TRY" when an object initializer omits it, and Balance above has no currency of its
    /// own.
    /// </summary>
    [ViewInReport("Döviz", 999)]
    public string CurrencyCode { get; init; } = "TRY";

    [ViewInReport("Kayıt Tarihi", 999, IsVisible = false)]
    public DateTime CreatedAt { get; init; }

    /// <summary>
    /// RegionName is labelled, while the RegionId paired with it below is hidden with an empty
    /// label.
    /// </summary>
    [ViewInReport("Bölge", 999)]
    public string? RegionName { get; init; }

    [ViewInReport("", 999, IsVisible = false)]
    public Guid? RegionId { get; init; }
}
