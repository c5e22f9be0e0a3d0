/*
 * Outcome of one provider attempt or of the merged run, naming the provider and splitting
 * recipients into successful and failed phone and email lists, which start empty rather than null.
 */
using System.Collections.Generic;

namespace EvvaTix.SaaS.Notification.Engine.Models
{
    public class NotificationResult
    {
        public bool IsSuccess { get; set; }

        public string Provider { get; set; }

        // ✅ SMS
        public List<string> SuccessfulNumbers { get; set; } = new();
        public List<string> FailedNumbers { get; set; } = new();

        // ✅ EMAIL
        public List<string> SuccessfulEmails { get; set; } = new();
        public List<string> FailedEmails { get; set; } = new();

        public string MessageId { get; set; }
        public string Error { get; set; }
    }
}
