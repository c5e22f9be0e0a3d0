/*
 * Contract that finds new passed jobs by comparing active jobs, stored versions and entries
 * already saved, then persists them and renders them into report bytes.
 */
using EvvaTix.SaaS.Backup.Shared.Abstractions;
using EvvaTix.SaaS.Backup.Shared.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvvaTix.SaaS.Backup.Agent.Core.Abstractions
{
    public interface IPassedJobService
    {
        List<PassedJob> DetectNewPassedJobs(
            List<ISchedulableJob> activeJobs,
            List<BackupVersion> versions,
            List<PassedJob> existingInDb);

        Task SavePassedJobsAsync(List<PassedJob> jobs);

        Task<byte[]> GeneratePdfReportAsync(List<PassedJob> jobs);
    }
}
