/*
 * A flat record holds one plan row for a list view. Each positional property carries a
 * ViewInReport attribute with a caption, and those set with IsVisible = false are kept on the row
 * but marked hidden. Read-only members derive values from the stored fields: a feature list parsed
 * from JSON, a delete lock tied to existing subscriptions, and checks on the restriction kind.
 */
using EvvaTix.SaaS.Shared.Attributes;
using EvvaTix.SaaS.Shared.Enums;

using System.Text.Json;

namespace EvvaTix.SaaS.Shared.DTOs.Tenancy;

public record CloudPlanListDto(
    [property: ViewInReport("", 999, true, IsVisible = false)]
    Guid Id,
    [property: ViewInReport("Paket Adı", 999,true)]
    string Name,
    [property: ViewInReport("Uygulama", 999,true)]
    string PlatformApplicationName,
    [property: ViewInReport("", 999,true, IsVisible = false)]
    Guid PlatformApplicationId,
    [property: ViewInReport("Plan Türü", 999,true)]
    PlanType PlanType,
    [property: ViewInReport("Süre (Ay)", 999,true)]
    int PeriodMonths,
    [property: ViewInReport("Bedava (Ay)", 999,true)]
    int FreeMonths,
    [property: ViewInReport("Fiyat", 999, true)]
    decimal Price,
    [property: ViewInReport("KDV Oranı", 999,true)]
    decimal TaxRate,
    [property: ViewInReport("Döviz", 999,true)]
    string CurrencyCode,
    [property: ViewInReport("Aktif mi?", 999,true)]
    bool IsActive,
    [property: ViewInReport("SMS Bildirimi", 999, true, IsVisible = false)]
    bool IncludesNotificationService,
    [property: ViewInReport("Plan Kısıtı", 999, true, IsVisible = false)]
    PlanRestrictionType RestrictionType,
    [property: ViewInReport("Kapsite (GB)", 999, true, IsVisible = false)]
    long StorageLimitInBytes,
    [property: ViewInReport("Hoşgörü Süresi", 999, true, IsVisible = false)]
    int GracePeriodDays,
    [property: ViewInReport("Popüler mi?", 999, true, IsVisible = false)]
    bool IsPopular,
    [property: ViewInReport("Deneme Gün", 999, true, IsVisible = false)]
    int? TrialDays,
    [property: ViewInReport("Abonelik Var mı?", 999, true, IsVisible = false)]
    bool HasSubscriptions,
    [property: ViewInReport("Açıklama", 999, true, IsVisible = false)]
    string Description,
    [property: ViewInReport("Özellikler (JSON)", 999, true, IsVisible = false)]
    string FeaturesJson,
    [property: ViewInReport("Pasifleşme Nedeni", 999, true, IsVisible = false)]    
    string DeactivationReason    
)
{
    // The JSON is parsed again on every read, so edits to the returned list are not kept. Null or
    // empty text gives an empty list, and so does the JSON literal null via the ?? fallback.
    // Malformed JSON throws from JsonSerializer. For example, ["a","b"] yields two items.
    public List<string> Features => !string.IsNullOrEmpty(FeaturesJson)
        ? JsonSerializer.Deserialize<List<string>>(FeaturesJson) ?? new()
        : new();

    // Deletion is blocked exactly when the plan has any subscriptions.
    public bool IsDeleteDisabled => HasSubscriptions;
    // When RestrictionType matches neither StorageBased nor UserBased, both this flag and
    // IsUserBased are false.
    public bool IsStorageBased => RestrictionType == PlanRestrictionType.StorageBased;
    public bool IsUserBased => RestrictionType == PlanRestrictionType.UserBased;
}
