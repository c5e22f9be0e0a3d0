/*
 * No keys are declared, so any value would come from an integer cast.
 */
namespace EvvaTix.SaaS.Shared.Enums;

public enum NotificationTemplateKey { }
