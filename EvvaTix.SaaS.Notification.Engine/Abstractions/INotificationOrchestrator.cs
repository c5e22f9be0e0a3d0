/*
 * Contract for sending one notification request and getting back a single result.
 */
using EvvaTix.SaaS.Notification.Engine.Models;

namespace EvvaTix.SaaS.Notification.Engine.Abstractions
{
    public interface INotificationOrchestrator
    {
        Task<NotificationResult> SendAsync(NotificationRequest request, CancellationToken ct = default);
    }
}
