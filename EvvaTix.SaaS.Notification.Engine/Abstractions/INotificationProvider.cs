/*
 * Contract for one named sending provider that sends a request and reports the result.
 */
using EvvaTix.SaaS.Notification.Engine.Models;

namespace EvvaTix.SaaS.Notification.Engine.Abstractions
{
    public interface INotificationProvider
    {
        string Name { get; }

        Task<NotificationResult> SendAsync(NotificationRequest request, CancellationToken ct = default);
    }
}
