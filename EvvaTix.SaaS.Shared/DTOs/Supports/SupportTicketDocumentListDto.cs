/*
 * Holds one support ticket document row for report listings: ViewInReport attributes set column
 * labels and order, hide the ids and raw byte count, and show FormattedSize in its place.
 * DownloadUrl alone stays settable after construction.
 */
using EvvaTix.SaaS.Shared.Attributes;
using EvvaTix.SaaS.Shared.Extensions;
using EvvaTix.SaaS.Shared.Models;

namespace EvvaTix.SaaS.Shared.DTOs.Supports;

public record SupportTicketDocumentListDto

{
    public System.Guid Id { get; init; } = default; 

    public System.Guid SupportTicketId { get; init; } = default; 

    [ViewInReport("", columnWidth: 999, IsVisible = false)]
    public System.Guid? TenantId { get; init; } = default;

    [ViewInReport("", columnWidth: 999, IsVisible = false)]
    public System.Guid? ResellerId { get; init; } = default;

    [ViewInReport("Bilet No", columnWidth: 999, Order = 1)]
    public string TicketNumber { get; init; } = string.Empty;

    [ViewInReport("Kategori", columnWidth: 999, Order = 2)]
    public string CategoryName { get; init; } = string.Empty;

    [ViewInReport("Talep Eden", columnWidth: 999, Order = 3)]
    public string RequesterName { get; init; } = string.Empty;

    [ViewInReport("Dosya Adı", columnWidth: 999, Order = 4)]
    public string FileName { get; init; } = string.Empty;


    /// <summary>
    /// Recomputed from FileSize on every read, so it always matches the stored byte count.
    /// </summary>
    [ViewInReport("Boyut", columnWidth: 999, Order = 5)]
    public string FormattedSize => FormatSize(FileSize);

    [ViewInReport("", columnWidth: 999, IsVisible = false)]
    public long? FileSize { get; init; }

    [ViewInReport("Yükleme Tarihi", columnWidth: 999, Order = 6)]
    public System.DateTime CreatedAt { get; init; } = default;


    [ViewInReport("SHA256 Checksum", columnWidth: 999, Order = 7)]
    public string Checksum { get; init; } = string.Empty;

    [ViewInReport("Doküman Notu", columnWidth: 999, Order = 8)]
    public string? DocumentNote { get; init; }


    public string? DownloadUrl { get; set; }
    private static string FormatSize(long? bytes)
    {
        // Null and zero both display as "0 B".
        if (bytes is null or 0)
            return "0 B";

        string[] suffix = { "B", "KB", "MB", "GB" };

        double len = bytes.Value;
        int order = 0;

        // Divides by 1024 until the value drops below 1024 or reaches GB, so 1536 gives order 1
        // and 1.5, while very large sizes stay in GB, such as "2048 GB".
        while (len >= 1024 && order < suffix.Length - 1)
        {
            order++;
            len /= 1024;
        }

        // Shows at most two decimals without trailing zeros, using the current culture's decimal
        // separator.
        return $"{len:0.##} {suffix[order]}";
    }
}
