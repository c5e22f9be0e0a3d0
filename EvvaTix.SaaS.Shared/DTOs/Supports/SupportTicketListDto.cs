/*
 * Describes one row of a support ticket list. Most properties carry a ViewInReport attribute with
 * a label and an Order value that numbers the visible columns from 1 to 16. Properties tagged with
 * an empty label and IsVisible = false stay on the record but are marked hidden. Two read-only
 * properties are computed from the stored dates each time they are read.
 */
using EvvaTix.SaaS.Shared.Attributes;
using EvvaTix.SaaS.Shared.Enums;

namespace EvvaTix.SaaS.Shared.DTOs.Supports;

public record SupportTicketListDto
{
    public Guid Id { get; init; }

    [ViewInReport("Bilet No", 999, true, Order = 1)]
    public string TicketNumber { get; init; }

    [ViewInReport("Tarih", 999, true, Order = 2)]
    public DateTime TicketDate { get; init; }

    /// <summary>
    /// The tenant and reseller identity fields, both ids and display names, are all tagged hidden.
    /// </summary>
    [ViewInReport("", 999, true, IsVisible = false)]
    public Guid TenantId { get; init; }
    [ViewInReport("", 999, true, IsVisible = false)]
    public string TenantName { get; init; }
    [ViewInReport("", 999, true, IsVisible = false)]
    public Guid? TenantByTenantUserId { get; init; }
    [ViewInReport("", 999, true, IsVisible = false)]
    public string TenantUserName { get; init; }

    [ViewInReport("", 999, true, IsVisible = false)]
    public Guid ResellerId { get; init; }
    [ViewInReport("", 999, true, IsVisible = false)]
    public string ResellerName { get; init; }
    [ViewInReport("", 999, true, IsVisible = false)]
    public Guid? ResellerByResellerUserId { get; init; }
    [ViewInReport("", 999, true, IsVisible = false)]
    public string ResellerUserName { get; init; }

    [ViewInReport("Talep Tipi", 999, true, Order = 3)]
    public SupportTicketType SupportTicketType { get; set; }

    [ViewInReport("Talep Eden", 999, true, Order = 4)]
    public string RequesterName { get; init; }

    [ViewInReport("TalepEden Personel", 999, true, Order = 5)]
    public string RequesterUserName { get; init; }

    [ViewInReport("Konu", 999, true, Order = 6)]
    public string Subject { get; init; }

    [ViewInReport("Durum", 999, true, Order = 7)]
    public SupportStatus Status { get; init; }

    [ViewInReport("Öncelik", 999, true, Order = 8)]
    public SupportPriority Priority { get; init; }

    [ViewInReport("Kategori", 999, true, Order = 9)]
    public SupportCategory Category { get; init; }

    /// <summary>
    /// The assigned and resolving user ids have no attribute and sit beside the staff names that
    /// are shown.
    /// </summary>
    public Guid? AssignedToHostUserId { get; init; }
    [ViewInReport("Atanan Personel", 999, true, Order = 10)]
    public string AssignedStaffName { get; init; }

    public Guid? ResolvedByHostUserId { get; init; }
    [ViewInReport("Çözen Personel", 999, true, Order = 11)]
    public string ResolvedStaffName { get; init; }

    [ViewInReport("Çözüm Tarihi", 999, true, Order = 12)]
    public DateTime? ResolvedAt { get; init; }

    [ViewInReport("Dahili Not", 999, true, Order = 13)]
    public string? InternalNote { get; init; }

    [ViewInReport("Teknik Çözüm Notu", 999, true, Order = 14)]
    public string? ResolutionNote { get; init; }

    [ViewInReport("Müşteri Özeti", 999, true, Order = 15)]
    public string? ResolutionSummary { get; init; }

    public string? Description { get; init; }

    [ViewInReport("Çözüm Süresi (Saat)", 999, true, Order = 16)]
    public double? ResolutionTimeHours => ResolvedAt.HasValue ? Math.Round((ResolvedAt.Value - TicketDate).TotalHours, 2) : null;

    [ViewInReport("", 999, true, IsVisible = false)]
    public bool IsSlaBreached => ResolvedAt.HasValue == false ? (DateTime.Now - TicketDate).TotalHours > 24 : false;

    [ViewInReport("", 999, true, IsVisible = false)]
    public bool HasAttachments { get; init; }
}
