/*
 * Builds Vatan messaging settings for SMS and WhatsApp from stored application settings on each
 * Map call, and fails when the WhatsApp API key is blank.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Shared.Models;
using EvvaTix.SaaS.Notification.Engine.Abstractions;
using EvvaTix.SaaS.Notification.Engine.Models;

namespace EvvaTix.SaaS.Backup.Infrastructure.Notificaiton.Mappers;

public class VatanSettingsMapper : ISettingsMapper
{
    private readonly DatabaseService _db;

    public Type TargetType => typeof(VatanSettings);

    public VatanSettingsMapper(DatabaseService db)
    {
        _db = db;
    }

    public object Map()
    {
        AppSettings settings = _db.GetSettings();

        // Only the WhatsApp key is checked: an empty or whitespace-only value throws, while the
        // SMS key and WhatsApp fields may stay null.
        if (string.IsNullOrWhiteSpace(settings.NotificationWhatsAppVatanApiKey))
            throw new Exception("Vatan API Key boş");

        return new VatanSettings
        {
            ApiKey = settings.NotificationWhatsAppVatanApiKey,
            SmsApiKey = settings.NotificationSmsVatanApiKey,
            Sender = settings.NotificationSmsVatanSender ?? "DEFAULT",

            // WhatsApp
            WhatsAppPhone = settings.NotificationWhatsAppVatanRegisteredPhone,
            WhatsAppPassword = settings.NotificationWhatsAppVatanPassword,
            WhatsAppRegId = settings.NotificationWhatsAppVatanRegId
        };
    }
}
