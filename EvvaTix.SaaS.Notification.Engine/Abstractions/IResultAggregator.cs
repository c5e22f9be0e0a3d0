/*
 * Contract that reduces a list of send results to one result.
 */
using EvvaTix.SaaS.Notification.Engine.Models;

namespace EvvaTix.SaaS.Notification.Engine.Abstractions
{
    public interface IResultAggregator
    {
        NotificationResult Merge(List<NotificationResult> results);
    }
}
