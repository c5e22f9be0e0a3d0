/*
 * Concrete providers, the values GetProviderOrder lists per channel; VatanSms is 0.
 */
namespace EvvaTix.SaaS.Notification.Engine.Enums
{
    public enum NotificationProviderType
    {
        VatanSms,
        TwilioSms,
        VatanWhatsApp,
        TwilioWhatsApp,
        SmtpEmail,
        SendGridEmail
    }
}
