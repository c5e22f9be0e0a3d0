/*
 * Messaging data shapes without members; this NotificationRequest is separate from the engine's.
 */
namespace EvvaTix.SaaS.Shared.DTOs.Messaging;

public class NotificationRequest { }
public class BackupResultDto { }
public class ThreatResultDto { }
