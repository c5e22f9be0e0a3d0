/*
 * Holds a provider's settings: its type, an enabled flag that defaults to true, and an ordering
 * value.
 */
using EvvaTix.SaaS.Notification.Engine.Enums;

namespace EvvaTix.SaaS.Notification.Engine.Models;

public class ProviderDescriptor
{
    public NotificationProviderType Type { get; set; }
public bool IsEnabled { get; set; } = true;
    public int Order { get; set; }
}
