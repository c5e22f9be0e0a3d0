/*
 * Supplies the notification engine with a fixed single-provider order per channel, and with
 * settings objects built by whichever injected mapper targets the requested type.
 */
using EvvaTix.SaaS.Notification.Engine.Abstractions;
using EvvaTix.SaaS.Notification.Engine.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services;

/// <summary>
/// Masaüstü Ajanı (Agent) bildirim motorunun SMS ve E-posta sağlayıcı siparişlerini ve ayarlarını dışarıdan dinamik alan bağımsız yapı ile hydrate eden provider sınıfı.
/// </summary>
public class AgentNotificationSettingsProvider : INotificationSettingsProvider
{
    private readonly IEnumerable<ISettingsMapper> _mappers;

    public AgentNotificationSettingsProvider(IEnumerable<ISettingsMapper> mappers)
    {
        _mappers = mappers;
    }

    /// <summary>
    /// Sms, Email and WhatsApp each get one provider, so there is no fallback; any other channel
    /// gets an empty list.
    /// </summary>
    public IReadOnlyList<NotificationProviderType> GetProviderOrder(NotificationChannel channel)
    {
        return channel switch
        {
            NotificationChannel.Sms => new[] { NotificationProviderType.VatanSms },
            NotificationChannel.Email => new[] { NotificationProviderType.SmtpEmail },
            NotificationChannel.WhatsApp => new[] { NotificationProviderType.VatanWhatsApp },
            _ => Array.Empty<NotificationProviderType>()
        };
    }

    /// <summary>
    /// Matches TargetType exactly, not by inheritance. The first match wins when several mappers
    /// target T, and a mapped object of another type comes back as null.
    /// </summary>
    public T GetSettings<T>() where T : class
    {
        var mapper = _mappers.FirstOrDefault(x => x.TargetType == typeof(T));
        if (mapper == null)
            throw new Exception("Mapper bulunamadı: " + typeof(T).Name);

        return mapper.Map() as T;
    }
}
