/*
 * Immutable list row for a platform application that carries its category both as a key and as a
 * display name, with ViewInReport captions on each property.
 */
using EvvaTix.SaaS.Shared.Attributes;

namespace EvvaTix.SaaS.Shared.DTOs.Settings;

/// <summary>
/// Id and PlatformApplicationCategoryId are hidden with IsVisible = false, so the category key
/// stays usable without appearing beside CategoryName.
/// </summary>
public record PlatformApplicationListDto(
    [property: ViewInReport("", 999, true, IsVisible = false)]
    Guid Id,
    [property: ViewInReport("", 999, true, IsVisible = false)]
    Guid PlatformApplicationCategoryId,
    [property: ViewInReport("Sıra", 999, true)]
    int DisplayOrder,
    [property: ViewInReport("Uygulama Adı", 999, true)]
    string Name,
    [property: ViewInReport("Kod", 999, true)]
    string Code,
    [property: ViewInReport("Kategori", 999, true)]
    string CategoryName,
    [property: ViewInReport("Açıklama", 999, true)]
    string Description,
    [property: ViewInReport("Versiyon", 999, true)]
    string CurrentVersion,
    [property: ViewInReport("Zorunlu", 999, true)]
    bool ForceUpdate,
    [property: ViewInReport("Durum", 999, true)]
    bool IsActive,
    [property: ViewInReport("Plan Sayısı", 999, true)]
    int PlanCount
);
