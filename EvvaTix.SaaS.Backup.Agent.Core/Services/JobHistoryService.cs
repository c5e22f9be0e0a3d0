/*
 * Stores backup job run records and reads them back, with both queries returning runs newest first
 * by start time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services
{
    public class JobHistoryService
    {
        private readonly LocalDbContext _db;

        public JobHistoryService(LocalDbContext db)
        {
            _db = db;
        }

        public void Record(BackupJobHistory history)
        {
            _db.JobHistory.Insert(history);
        }

        public List<BackupJobHistory> GetHistory(Guid jobId)
        {
            // Returns an empty list when the job has no recorded runs.
            return _db.JobHistory.Find(x => x.JobId == jobId).OrderByDescending(x => x.StartTime).ToList();
        }

        public List<BackupJobHistory> GetLastRuns(int count = 50)
        {
            // Runs from all jobs are sorted before the limit is applied, so this returns the
            // newest count runs, 50 by default.
            return _db.JobHistory.FindAll().OrderByDescending(x => x.StartTime).Take(count).ToList();
        }
    }
}
