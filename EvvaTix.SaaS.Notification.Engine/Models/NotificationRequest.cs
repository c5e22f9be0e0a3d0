/*
 * Carries one notification: text, optional subject and attachment path, the channel that selects
 * the provider chain, and the recipients; Message starts empty, which
 * NotificationProviderBase.Validate rejects.
 */
using System.Collections.Generic;
using EvvaTix.SaaS.Notification.Engine.Enums;

namespace EvvaTix.SaaS.Notification.Engine.Models
{
    public class NotificationRequest
    {
        public string Subject { get; set; }
        public string Message { get; set; } = string.Empty;
        public string FilePath { get; set; }

        public NotificationChannel Channel { get; set; }

        public List<string> Phones { get; set; } = new List<string>();
        public List<string> Emails { get; set; } = new List<string>();

        public Dictionary<string, string> Metadata { get; set; }
    }
}
