/*
 * Positional, immutable row for one reseller tier: both IDs are hidden with empty labels, while
 * the reseller name, minimum invoice count and commission rate carry visible ViewInReport labels.
 */
using EvvaTix.SaaS.Shared.Attributes;

namespace EvvaTix.SaaS.Shared.DTOs.Resellers;

public record ResellerTierListDto(
    [property: ViewInReport("", 999, IsVisible = false)]
    Guid Id,
    [property: ViewInReport("", 999, IsVisible = false)]
    Guid ResellerId,
    [property: ViewInReport("Bayi Adı", 999)]
    string ResellerName,
    [property: ViewInReport("Gereken Fatura", 999)]
    int MinInvoiceCount,
    [property: ViewInReport("Komisyon Oranı (%)", 999)]
    decimal CommissionRate
);
