/*
 * Record for one region list row, pairing the default storage server's optional id and name with a
 * server count.
 */
using EvvaTix.SaaS.Shared.Attributes;

namespace EvvaTix.SaaS.Shared.DTOs.Settings;

/// <summary>
/// Id and DefaultStorageServerId set IsVisible = false, and every column given an order number uses
/// 999.
/// </summary>
public record RegionListDto(
    [property: ViewInReport("", IsVisible = false)] Guid Id,
    [property: ViewInReport("Bölge Adı", 999)] string Name, 
    [property: ViewInReport("Bölge Kodu", 999)] string Code, 
    [property: ViewInReport("Depolama Sunucus", 999, IsVisible = false)] Guid? DefaultStorageServerId,
    [property: ViewInReport("Depolama Sunucus", 999)] string? DefaultStorageServerName, 
    [property: ViewInReport("Durum", 999)] bool IsActive,
    [property: ViewInReport("Sunucu Sayısı", 999)] int StorageServerCount);
