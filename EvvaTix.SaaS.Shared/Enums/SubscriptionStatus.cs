/*
 * Lists the lifecycle states of a subscription, each with a Display name and description for UI
 * labels. The values are implicit, so Pending is 0 and Cancelled is 4.
 */
using System.ComponentModel.DataAnnotations;

namespace EvvaTix.SaaS.Shared.Enums;

public enum SubscriptionStatus
{
    /// <summary>
    /// Because Pending is 0, an unset field of this type holds Pending.
    /// </summary>
    [Display(Name = "Beklemede", Description = "Abonelik süreci başlatıldı, aktivasyon için onay veya ödeme bekleniyor.")]
    Pending,

    [Display(Name = "Aktif", Description = "Abonelik yürürlükte ve hizmet erişimi açık.")]
    Active,

    [Display(Name = "Süresi Dolmuş", Description = "Abonelik periyodu sona erdi, yenileme yapılması gerekiyor.")]
    Expired,

    [Display(Name = "Askıya Alındı", Description = "Güvenlik veya ödeme gecikmesi nedeniyle hizmet erişimi geçici olarak kısıtlandı.")]
    Suspended,

    [Display(Name = "İptal Edildi", Description = "Abonelik kalıcı olarak kapatıldı, tekrar aktivasyon gerektirir.")]
    Cancelled
}
