using EvvaTix.SaaS.Shared.Enums;
using System;
using System.ComponentModel.DataAnnotations;

namespace EvvaTix.SaaS.Shared.DTOs.Supports;

/// <summary>
/// One entry per action on a ticket, keeping the status and assignee as they stood then.
/// </summary>
public class SupportTicketHistoryDto
{
    public Guid Id { get; set; }

    [Required]
    public Guid SupportTicketId { get; set; } // Hangi talebe ait?

    [Required]
    public SupportTransactionType TransactionType { get; set; } // Hangi tip harekettir?

    [Required]
    public SupportStatus Status { get; set; } // O anki statü neyse kayıt hangi statüde?

    public Guid? SnapshotAssignedToHostUserId { get; set; } // Kim üzerindeydi o anda?

    /// <summary>
    /// A null Note passes, since only the length is checked.
    /// </summary>
    [StringLength(1000, ErrorMessage = "Not alanı 1000 karakterden fazla olamaz.")]
    public string Note { get; set; } // Yapılan yorum, atama notu vs.

    /// <summary>
    /// Local server time at construction, replaced when a value is deserialized.
    /// </summary>
    public DateTime TransactionDate { get; set; } = DateTime.Now; // Kayıt zamanı
}
