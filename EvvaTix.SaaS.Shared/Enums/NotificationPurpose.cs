/*
 * Declares no named values; a default field of this type is 0.
 */
namespace EvvaTix.SaaS.Shared.Enums;

public enum NotificationPurpose { }
