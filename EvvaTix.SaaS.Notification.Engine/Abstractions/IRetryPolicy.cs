/*
 * Contract that wraps a send action passed as a delegate and returns its result.
 */
using EvvaTix.SaaS.Notification.Engine.Models;

namespace EvvaTix.SaaS.Notification.Engine.Abstractions
{
    public interface IRetryPolicy
    {
        Task<NotificationResult> ExecuteAsync(Func<Task<NotificationResult>> action, CancellationToken ct = default);
    }
}
