/*
 * Delivery channels; Sms is 0 and so the default value.
 */
namespace EvvaTix.SaaS.Notification.Engine.Enums
{
    public enum NotificationChannel
    {
        Sms,
        Email,
        WhatsApp
    }
}
