/*
 * Holds the ordered providers for one channel; Providers starts as an empty list rather than null.
 */
using System.Collections.Generic;
using EvvaTix.SaaS.Notification.Engine.Abstractions;

namespace EvvaTix.SaaS.Notification.Engine.Models
{
    public class ProviderChain
    {
        public List<INotificationProvider> Providers { get; set; }
            = new List<INotificationProvider>();
    }
}
