/*
 * Ranks ticket urgency from Low at 1 to Urgent at 4, so a larger value means more urgent and
 * values can be compared or sorted numerically.
 */
using System.ComponentModel.DataAnnotations;

namespace EvvaTix.SaaS.Shared.Enums;

/// <summary>
/// Destek taleplerinin önem derecesini belirten enumeration.
/// </summary>
public enum SupportPriority
{
    [Display(Name = "Düşük", Description = "Aciliyeti olmayan, bilgi amaçlı talepler.")]
    Low = 1,

    [Display(Name = "Orta", Description = "Normal işleyişi etkileyen standart talepler.")]
    Medium = 2,

    [Display(Name = "Yüksek", Description = "Kritik fonksiyonları etkileyen, hızlı çözüm beklenen talepler.")]
    High = 3,

    /// <summary>
    /// Urgent is the highest value, 4, while an unset field holds 0, which is below Low.
    /// </summary>
    [Display(Name = "Acil (Kritik)", Description = "Sistemin durmasına neden olan, anında müdahale gereken durumlar.")]
    Urgent = 4
}
