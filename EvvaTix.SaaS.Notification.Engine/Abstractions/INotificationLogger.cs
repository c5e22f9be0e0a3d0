/*
 * Contract for recording one notification request together with the result it got.
 */
using EvvaTix.SaaS.Notification.Engine.Models;

namespace EvvaTix.SaaS.Notification.Engine.Abstractions
{
    public interface INotificationLogger
    {
        Task LogAsync(NotificationRequest request, NotificationResult result, CancellationToken ct = default);
    }
}
