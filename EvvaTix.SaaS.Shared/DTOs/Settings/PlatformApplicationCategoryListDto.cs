/*
 * Immutable list row for a platform application category, with ViewInReport captions on each
 * column.
 */
using EvvaTix.SaaS.Shared.Attributes;

namespace EvvaTix.SaaS.Shared.DTOs.Settings;

/// <summary>
/// Only Id is hidden, and ApplicationCount is a plain int set by whoever builds the row.
/// </summary>
public record PlatformApplicationCategoryListDto(
    [property: ViewInReport("", 999, true, IsVisible = false)]
    Guid Id,
    [property: ViewInReport("Kategori Adı", 999, true)]
    string Name,
    [property: ViewInReport("Kod", 999, true)]
    string Code,
    [property: ViewInReport("Açıklama", 999, true)]
    string Description,
    [property: ViewInReport("Sıra", 999, true)]
    int DisplayOrder,
    [property: ViewInReport("Uygulama Sayısı", 999, true)]
    int ApplicationCount
);
