/*
 * Carries the input for resolving a ticket: the ticket Id, a required resolution note, an optional
 * customer summary and a close flag that is off by default.
 */
using System.ComponentModel.DataAnnotations;

namespace EvvaTix.SaaS.Shared.DTOs.Supports;

public record SupportTicketResolveDto
{
    [Required]
    public Guid Id { get; set; }

    [Required(ErrorMessage = "Analiz raporları için çözüm notu girmek zorunludur.")]
    [StringLength(2000, ErrorMessage = "Çözüm notu çok uzun.")]
    public string ResolutionNote { get; set; } = string.Empty;

    [StringLength(1000, ErrorMessage = "Müşteri özeti çok uzun.")]
    public string? ResolutionSummary { get; set; }

    public bool CloseImmediately { get; set; } = false;
}
