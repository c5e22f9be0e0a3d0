/*
 * Only Email is declared, as 0, which every default value also equals.
 */
namespace EvvaTix.SaaS.Shared.Enums;

public enum NotificationMethod { Email }
