/*
 * Names the SMS providers that can be selected, each with a display name and a Turkish
 * description.
 */
using System.ComponentModel.DataAnnotations;

namespace EvvaTix.SaaS.Shared.Enums;

/// <summary>
/// Values are implicit, so VatanSms is 0 and Twilio is 1.
/// </summary>
public enum SmsProvider
{
    [Display(Name = "Vatan SMS", Description = "Türkiye yerel pazarında SMS gönderimi için kullanılan servis sağlayıcı.")]
    VatanSms,

    [Display(Name = "Twilio Global", Description = "Uluslararası pazarlar ve global ölçekli SMS gönderimleri için kullanılan servis.")]
    Twilio
}
