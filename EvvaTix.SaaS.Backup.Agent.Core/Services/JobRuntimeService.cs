/*
 * Takes the jobs that BackupRuntime reports as running and projects each into a new RunningJobInfo
 * holding its id, name, current step and progress. Callers get plain objects rather than the
 * runtime's own entries.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Runtime;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services
{
    public class JobRuntimeService
    {
        private readonly BackupRuntime _runtime;

        public JobRuntimeService(BackupRuntime runtime)
        {
            _runtime = runtime;
        }

        public List<RunningJobInfo> GetRunningJobs()
        {
            // ToList runs the projection right away, so the list reflects the runtime's state at
            // the moment of the call and does not change as jobs advance.
            return _runtime.GetRunningJobs()
                .Select(x => new RunningJobInfo
                {
                    JobId = x.JobId,
                    JobName = x.JobName,
                    CurrentStep = x.CurrentStep,
                    Progress = x.Progress
                })
                .ToList();
        }
    }

    public class RunningJobInfo
    {
        public Guid JobId { get; set; }
        public string? JobName { get; set; }
        public string? CurrentStep { get; set; }
        public double Progress { get; set; }
    }
}
