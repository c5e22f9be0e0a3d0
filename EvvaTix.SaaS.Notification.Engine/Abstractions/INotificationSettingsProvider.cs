/*
 * Contract that gives each channel's ordered provider list and a settings object per requested
 * type.
 */
using EvvaTix.SaaS.Notification.Engine.Enums;

namespace EvvaTix.SaaS.Notification.Engine.Abstractions
{
    public interface INotificationSettingsProvider
    {
        IReadOnlyList<NotificationProviderType> GetProviderOrder(NotificationChannel channel);

        T GetSettings<T>() where T : class;
    }
}
