/*
 * Record for one storage server list row, holding its region, URL, status, capacity and used space
 * in GB, usage percentage, region id and access and secret keys.
 */
using EvvaTix.SaaS.Shared.Attributes;
using EvvaTix.SaaS.Shared.Enums;

namespace EvvaTix.SaaS.Shared.DTOs.Settings;

/// <summary>
/// Name through UsagePercentage carry labelled ViewInReport attributes, while Id, RegionId,
/// AccessKey and SecretKey use an empty label with IsVisible = false.
/// </summary>
public record StorageServerListDto(
    [property: ViewInReport("", IsVisible = false)] Guid Id, 
    [property: ViewInReport("Sunucu Adı")] string Name, 
    [property: ViewInReport("Bölge")] string RegionName, 
    [property: ViewInReport("Adres")] string ServerUrl, 
    [property: ViewInReport("Durum")] StorageStatus Status, 
    [property: ViewInReport("Toplam Kapasite (GB)")] double TotalGB,
    [property: ViewInReport("Kullanılan Alan (GB)")] double UsedGB, 
    [property: ViewInReport("Doluluk Oranı (%)")] double UsagePercentage,
    [property: ViewInReport("", IsVisible = false)] Guid RegionId,
    [property: ViewInReport("", IsVisible = false)] string AccessKey,
    [property: ViewInReport("", IsVisible = false)] string SecretKey);
