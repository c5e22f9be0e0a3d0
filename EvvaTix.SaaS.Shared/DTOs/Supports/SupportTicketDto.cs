/*
 * Carries one support ticket between layers: its type, the tenant and reseller parties, subject
 * and details, assignment, resolution, attached documents and history entries. DataAnnotations
 * attributes validate the ticket type, subject and description when the model is validated. New
 * uploads and deleted document IDs travel in their own lists beside the existing Documents list.
 */
using EvvaTix.SaaS.Shared.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace EvvaTix.SaaS.Shared.DTOs.Supports;

public class SupportTicketDto
{
    public Guid Id { get; set; }
    public string TicketNumber { get; set; }
    // 1. Talep Tipi
    [Required(ErrorMessage = "Lütfen talep tipini (Bayi/Müşteri) belirtiniz.")]
    [EnumDataType(typeof(SupportTicketType), ErrorMessage = "Lütfen talep tipini (Bayi/Müşteri) belirtiniz.")]
    public SupportTicketType SupportTicketType { get; set; }

    // 2. Müşteri Bilgileri
    public Guid? TenantId { get; set; }
    public string TenantName { get; set; }
    public Guid? TenantByTenantUserId { get; set; }
    public string TenantUserName { get; set; }

    // 3. Bayi Bilgileri
    public Guid? ResellerId { get; set; }
    public string ResellerName { get; set; }
    public Guid? ResellerByResellerUserId { get; set; }
    public string ResellerUserName { get; set; }

    // 4. Talep Detayları
    [Required(ErrorMessage = "Konu başlığı boş geçilemez.")]
    [StringLength(250, ErrorMessage = "Konu çok uzun.")]
    public string Subject { get; set; }

    /// <summary>
    /// Required rejects null, empty and, by default, whitespace-only text, and unlike Subject this
    /// field has no length limit.
    /// </summary>
    [Required(ErrorMessage = "Talep açıklaması zorunludur.")]
    public string Description { get; set; }

    public SupportCategory Category { get; set; }
    public SupportPriority Priority { get; set; }
    /// <summary>
    /// Set to local time when the object is constructed, so a deserialized payload without this
    /// field keeps that construction time; Status likewise starts as Open.
    /// </summary>
    public DateTime TicketDate { get; set; } = DateTime.Now;
    public SupportStatus Status { get; set; } = SupportStatus.Open;

    // 5. Admin / Operasyon Bilgileri
    public Guid? AssignedToHostUserId { get; set; }
    public string AssignedStaffName { get; set; }

    public string InternalNote { get; set; }
    public string ResolutionNote { get; set; }

    // 6. Çözüm Özeti
    public string ResolutionSummary { get; set; }
    public Guid? ResolvedByHostUserId { get; set; }
    public string ResolvedStaffName { get; set; }
    public DateTime? ResolvedAt { get; set; }

    // 7. Talebi Açan Bilgisi ve Geçmiş
    public string RequesterName { get; set; }
    public string RequesterUserName { get; set; }

    /// <summary>
    /// These lists start empty, so callers can add to them or loop over them without a null check,
    /// unless a payload sets them to null.
    /// </summary>
    public List<SupportTicketDocumentListDto> Documents { get; set; } = new();
    public List<SupportTicketHistoryDto> Histories { get; set; } = new();
    /// <summary>
    /// The fixed JSON names keep these two keys as written, whatever naming policy the serializer
    /// uses.
    /// </summary>
    [JsonPropertyName("newFiles")]
    public List<UploadFileDto> NewFiles { get; set; } = new();
    [JsonPropertyName("deletedDocumentIds")]
    public List<Guid> DeletedDocumentIds { get; set; } = new();
}
