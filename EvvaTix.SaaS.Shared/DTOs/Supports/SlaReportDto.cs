/*
 * Carries one support ticket's service-level figures for a report. Each column uses the same
 * ViewInReport group and is numbered by Order from 1 to 6.
 */
using EvvaTix.SaaS.Shared.Attributes;
using EvvaTix.SaaS.Shared.Enums;

namespace EvvaTix.SaaS.Shared.DTOs.Supports;

public class SlaReportDto
{
    [ViewInReport("Destek Kayıtları", 999, true, Order = 1, DisplayName = "Bilet No")] public string TicketNumber { get; set; } = default!;

    [ViewInReport("Destek Kayıtları", 999, true, Order = 2, DisplayName = "Öncelik")]
    public SupportPriority Priority { get; set; }

    [ViewInReport("Destek Kayıtları", 999, true, Order = 3, DisplayName = "Oluşturulma")]
    public DateTime TicketDate { get; set; }

    [ViewInReport("Destek Kayıtları", 999, true, Order = 4, DisplayName = "Hedef Çözüm Süresi (Saat)")]
    public int TargetHours { get; set; }

    [ViewInReport("Destek Kayıtları", 999, true, Order = 5, DisplayName = "Gerçekleşen Süre (Saat)")]
    public double ActualHours { get; set; }

    /// <summary>
    /// Computed on each read and not stored. A ticket that exactly meets its target counts as on
    /// time: a target of 24 with 24.0 actual gives "Zamanında", while 24.5 gives "İHLAL EDİLDİ".
    /// </summary>
    [ViewInReport("Destek Kayıtları", 999, true, Order = 6, DisplayName = "İhlal Durumu")]
    public string BreachStatus => ActualHours > TargetHours ? "İHLAL EDİLDİ" : "Zamanında";
}
