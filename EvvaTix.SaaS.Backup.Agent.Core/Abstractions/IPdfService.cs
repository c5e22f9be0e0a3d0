/*
 * Contract that turns a backup result, a threat summary or a passed-job list into report bytes.
 */
using EvvaTix.SaaS.Backup.Shared.Dtos;
using System.Collections.Generic;

namespace EvvaTix.SaaS.Backup.Agent.Core.Abstractions
{
    public interface IPdfService
    {
        byte[] GenerateBackupReport(BackupResultDto model);

        byte[] GenerateThreatReport(ThreatSummary summary);

        byte[] GeneratePassedJobsReport(List<EvvaTix.SaaS.Backup.Shared.Models.PassedJob> jobs);
    }
}
