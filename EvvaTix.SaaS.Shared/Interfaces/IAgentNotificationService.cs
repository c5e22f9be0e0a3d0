/*
 * Contract for publishing backup results and threat reports passed in as messaging DTOs.
 */
using EvvaTix.SaaS.Shared.DTOs.Messaging;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface IAgentNotificationService
{
    Task PublishBackupResultAsync(BackupResultDto report);
    Task PublishThreatReportAsync(ThreatResultDto report);
}
