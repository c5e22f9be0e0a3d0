/*
 * Immutable record holding one reseller wallet row for list and report views. It puts the wallet's
 * balance and status next to its reseller's name and its currency code and symbol.
 */
using System;

namespace EvvaTix.SaaS.Shared.DTOs.Resellers;

/// <summary>
/// As a positional record, it compares by value across all ten members. The three Guid keys are
/// marked IsVisible = false, so a report shows names and codes rather than identifiers.
/// </summary>
public record ResellerWalletListDto(
    [property: EvvaTix.SaaS.Shared.Attributes.ViewInReport("", 999, true, IsVisible = false)] Guid Id,
    [property: EvvaTix.SaaS.Shared.Attributes.ViewInReport("", 999, true, IsVisible = false)] Guid ResellerId,
    [property: EvvaTix.SaaS.Shared.Attributes.ViewInReport("Bayi Adı", 999, true)] string ResellerName,
    [property: EvvaTix.SaaS.Shared.Attributes.ViewInReport("Cüzdan Adı", 999, true)] string WalletName,
    [property: EvvaTix.SaaS.Shared.Attributes.ViewInReport("Bakiye", 999, true)] decimal Balance,
    [property: EvvaTix.SaaS.Shared.Attributes.ViewInReport("", 999, true, IsVisible = false)] Guid CurrencyId,
    [property: EvvaTix.SaaS.Shared.Attributes.ViewInReport("Döviz", 999, true)] string CurrencyCode,
    [property: EvvaTix.SaaS.Shared.Attributes.ViewInReport("Sembol", 999, true)] string CurrencySymbol,
    [property: EvvaTix.SaaS.Shared.Attributes.ViewInReport("Durum", 999, true)] bool IsActive,
    [property: EvvaTix.SaaS.Shared.Attributes.ViewInReport("Varsayılan", 999, true)] bool IsDefault
);
