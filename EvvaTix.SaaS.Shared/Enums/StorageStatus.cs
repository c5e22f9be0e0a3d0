/*
 * Defines the states a storage unit can be in, each with a Turkish display name and description.
 */
using System.ComponentModel.DataAnnotations;

namespace EvvaTix.SaaS.Shared.Enums;

/// <summary>
/// Values start at 1, so an unset default of 0 matches no defined state.
/// </summary>
public enum StorageStatus
{
    [Display(Name = "Aktif", Description = "Depolama birimi tam kapasite ve sorunsuz çalışıyor.")]
    Active = 1,

    [Display(Name = "Pasif", Description = "Depolama birimi manuel olarak veya sistem tarafından devreden çıkarıldı.")]
    Passive = 2,

    [Display(Name = "Bakımda", Description = "Güncelleme veya fiziksel müdahale nedeniyle geçici olarak kısıtlı modda.")]
    Maintenance = 3,

    [Display(Name = "Kapasite Dolu", Description = "Depolama alanı limitine ulaştı, acil genişletme veya temizlik gerekiyor.")]
    Full = 4,
}
