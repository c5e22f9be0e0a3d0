/*
 * Finds scheduled jobs whose start time today has passed without a successful backup, records them
 * as PassedJob entries, and offers PDF reporting and reading back of the stored entries. A caller
 * typically loads the existing entries with GetAllPassedJobsFromDbAsync, passes them with the
 * active jobs and the versions to DetectNewPassedJobs, then hands the result to
 * SavePassedJobsAsync and GeneratePdfReportAsync. The storage and PDF calls are pushed onto the
 * thread pool with Task.Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;
using EvvaTix.SaaS.Backup.Shared.Abstractions;
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services
{
    public class PassedJobService : IPassedJobService
    {
        private readonly LocalDbContext _context;
        private readonly IPdfService _pdfService;

        public PassedJobService(LocalDbContext context, IPdfService pdfService)
        {
            _pdfService = pdfService;
            _context = context;
        }

        /// <summary>
        /// A job counts as passed only when three things hold: its start time today has been
        /// reached, no successful version of it was created at or after that time, and existingInDb
        /// has no entry with its JobId from any day. For example, with a 02:30 start at 10:00 and
        /// the last success at 01:00, the job is added. If the success came at 02:45, it is not.
        /// </summary>
        public List<PassedJob> DetectNewPassedJobs(
            List<ISchedulableJob> activeJobs,
            List<BackupVersion> versions,
            List<PassedJob> existingInDb)
        {
            var now = DateTime.UtcNow;
            var passedJobs = new List<PassedJob>();

            foreach (var job in activeJobs)
            {
                // The start time is local, as PlannedExecutionTime below: a 02:30 start means 02:30
                // today on this machine's clock, turned to UTC to compare with the versions.
                var todayDeadlineUtc = (DateTime.Now.Date + job.StartTime).ToUniversalTime();

                // Eğer saat henüz gelmediyse, planlanan görevi geçmişe düşürme.
                if (now < todayDeadlineUtc) continue;

                // The same instant is used for both the deadline and the version check, so a
                // backup that starts exactly at the planned time counts as on time.
                var hasSuccessfulBackup = versions.Any(v => v.JobId == job.Id && v.IsSuccessful && v.CreatedAtUtc >= todayDeadlineUtc);

                if (!hasSuccessfulBackup && !existingInDb.Any(p => p.JobId == job.Id))
                {
                    // Jobs that are neither DatabaseJob nor DocumentJob get the fallback name.
                    // JobType tells apart only DatabaseJob, so every other type is labelled
                    // "dosya".
                    passedJobs.Add(new PassedJob
                    {
                        Id = Guid.NewGuid(),
                        JobId = job.Id,
                        JobName = job is DatabaseJob databaseJob
                            ? databaseJob.JobName
                            : job is DocumentJob documentJob ? documentJob.JobName : "Bilinmeyen İş",
                        JobType = job is DatabaseJob ? "veritabanı" : "dosya",
                        DetectedAt = DateTime.Now,
                        PlannedExecutionTime = DateTime.Now.Date + job.StartTime,
                        IsInQueue = false
                    });
                }
            }

            return passedJobs;
        }

        public async Task SavePassedJobsAsync(List<PassedJob> jobs)
        {
            // With a null or empty list, nothing is written and no task is started.
            if (jobs == null || !jobs.Any()) return;

            await Task.Run(() =>
            {
                _context.PassedJobs.Insert(jobs);
            });
        }

        public async Task<byte[]?> GeneratePdfReportAsync(List<PassedJob> jobs)
        {
            // A null or empty list gives null instead of a report, so callers must handle a
            // missing PDF.
            if (jobs == null || !jobs.Any()) return null;

            return await Task.Run(() =>
            {
                return _pdfService.GeneratePassedJobsReport(jobs);
            });
        }

        public async Task<List<PassedJob>> GetAllPassedJobsFromDbAsync()
        {
            return await Task.Run(() =>
            {
                return _context.PassedJobs.FindAll().ToList();
            });
        }
    }
}
