using System.Collections.Generic;
using System.Linq;
using EvvaTix.SaaS.Notification.Engine.Abstractions;
using EvvaTix.SaaS.Notification.Engine.Models;

namespace EvvaTix.SaaS.Notification.Engine.Orchestration
{
    /// <summary>
    /// Merges the attempts of one chain: successful if any attempt succeeded, named after that
    /// attempt's provider, with every attempt's addresses gathered and the failed attempts' errors
    /// kept.
    /// </summary>
    public class ResultAggregator : IResultAggregator
    {
        public NotificationResult Merge(List<NotificationResult> results)
        {
            var success = results.FirstOrDefault(r => r.IsSuccess);
            var errors = results.Where(r => !r.IsSuccess && r.Error != null).Select(r => r.Error).ToList();

            return new NotificationResult
            {
                IsSuccess = success != null,
                Provider = success?.Provider,
                MessageId = success?.MessageId,
                SuccessfulNumbers = results.SelectMany(r => r.SuccessfulNumbers).Distinct().ToList(),
                FailedNumbers = results.SelectMany(r => r.FailedNumbers).Distinct().ToList(),
                SuccessfulEmails = results.SelectMany(r => r.SuccessfulEmails).Distinct().ToList(),
                FailedEmails = results.SelectMany(r => r.FailedEmails).Distinct().ToList(),
                Error = errors.Count > 0 ? string.Join(" | ", errors) : null
            };
        }
    }
}
