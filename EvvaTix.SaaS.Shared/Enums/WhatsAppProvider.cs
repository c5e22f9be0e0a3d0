/*
 * Chooses which channel sends WhatsApp notifications. VatanSms is 0, so it is the default when no
 * provider is set.
 */
using System.ComponentModel.DataAnnotations;

namespace EvvaTix.SaaS.Shared.Enums;

public enum WhatsAppProvider
{
    [Display(Name = "Vatan SMS", Description = "Yerel entegrasyon kanalı üzerinden WhatsApp bildirim gönderimi.")]
    VatanSms = 0,

    [Display(Name = "Twilio Global", Description = "Uluslararası standartlarda Twilio API altyapısı ile WhatsApp iletişimi.")]
    Twilio = 1
}
