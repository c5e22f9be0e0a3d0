/*
 * Describes one support ticket history entry as an immutable record; its ViewInReport-marked
 * properties define report columns, ordered 1 through 6 by their Order values.
 */
using EvvaTix.SaaS.Shared.Attributes;
using EvvaTix.SaaS.Shared.Enums;

namespace EvvaTix.SaaS.Shared.DTOs.Supports;

/// <summary>
/// UI ve Rapor motoru için Destek Talebi Geçmişi Maskesi.
/// </summary>
public record SupportTicketHistoryListDto
{
    public Guid Id { get; init; }

    [ViewInReport("İşlem Tarihi", columnWidth: 999, isDefaultSort: true, Order = 1)]
    public DateTime TransactionDate { get; init; }

    [ViewInReport("İşlem Tipi", columnWidth: 999, isDefaultSort: true, Order = 2)]
    public SupportTransactionType TransactionType { get; init; }

    /// <summary>
    /// IsVisible = false hides this column, but it still holds slot 3 in the column order.
    /// </summary>
    [ViewInReport("Bilet Id", columnWidth: 999, isDefaultSort: true, Order = 3, IsVisible = false)]
    public Guid SupportTicketId { get; init; }

    [ViewInReport("Durum", columnWidth: 999, isDefaultSort: true, Order = 4)]
    public SupportStatus Status { get; init; }

    [ViewInReport("Sorumlu Personel", columnWidth: 999, isDefaultSort: true, Order = 5)]
    public string? SnapshotAssignedStaffName { get; init; }
    /// <summary>
    /// Unlike the staff name above, this property has no ViewInReport attribute, so it declares no
    /// report column.
    /// </summary>
    public Guid? SnapshotAssignedToHostUserId { get; init; }


    [ViewInReport("İşlem Notu", columnWidth: 999, isDefaultSort: true, Order = 6)]
    public string Note { get; init; } = null!;
}
