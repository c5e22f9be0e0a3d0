/*
 * Starts Quartz's default scheduler and registers cron-triggered BackupWorkerJob runs keyed by a
 * job id. When a trigger fires, the worker turns the key back into the id and hands it to the
 * coordinator.
 */
using Quartz;
using Quartz.Impl;
using System;
using System.Threading.Tasks;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services
{
    public class QuartzScheduler
    {
        private readonly IScheduler _scheduler;

        /// <summary>
        /// The constructor blocks until the scheduler has been created and started, so jobs can be
        /// scheduled as soon as the object exists.
        /// </summary>
        public QuartzScheduler()
        {
            _scheduler = StdSchedulerFactory.GetDefaultScheduler().Result;
            _scheduler.Start().Wait();
        }

        public async Task ScheduleJobAsync(Guid jobId, string cronExpression)
        {
            // The job key is the id's string form, which BackupWorkerJob later parses back. Quartz
            // rejects a second job with a key that already exists, so each id can be scheduled
            // only once per scheduler.
            var jobDetail = JobBuilder.Create<BackupWorkerJob>()
                .WithIdentity(jobId.ToString())
                .Build();

            var trigger = TriggerBuilder.Create()
                .WithIdentity(jobId.ToString() + "_trigger")
                .WithCronSchedule(cronExpression)
                .Build();

            await _scheduler.ScheduleJob(jobDetail, trigger);
        }
    }

    /// <summary>
    /// Runs the triggered set, whose id is the job key, through the coordinator, so its state is
    /// kept in job_states.
    /// </summary>
    public class BackupWorkerJob : IJob
    {
        private readonly JobExecutionCoordinator _coordinator;

        public BackupWorkerJob(JobExecutionCoordinator coordinator)
        {
            _coordinator = coordinator;
        }

        public async Task Execute(IJobExecutionContext context)
        {
            Console.WriteLine($"[INFO] Zamanlanmis görev tetiklendi: {DateTime.Now}");
            // Guid.Parse works because ScheduleJobAsync named the job after a Guid. A job with a
            // key in any other form throws FormatException here.
            await _coordinator.ExecuteAsync(Guid.Parse(context.JobDetail.Key.Name), context.MergedJobDataMap.GetString("jobType"), context.CancellationToken);
        }
    }
}
