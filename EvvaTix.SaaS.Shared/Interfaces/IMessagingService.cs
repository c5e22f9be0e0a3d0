/*
 * Contract for sending and verifying one-time codes and for queuing backup and threat reports.
 */
using EvvaTix.SaaS.Shared.DTOs.Messaging;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface IMessagingService
{
    Task SendOtpAsync(NotificationRequest request);
    Task<bool> VerifyAndConfirmAsync(string email, string code);
    Task EnqueueBackupReportAsync(BackupResultDto report);
    Task EnqueueThreatReportAsync(ThreatResultDto report);
}
