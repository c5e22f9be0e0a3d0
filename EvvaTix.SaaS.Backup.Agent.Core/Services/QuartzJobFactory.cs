/*
 * Builds each Quartz job instance by resolving the job's type from the service provider, so jobs
 * get their constructor dependencies injected. ReturnJob does nothing with the instance.
 */
using Quartz;
using Quartz.Spi;
using System;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services
{
    public class QuartzJobFactory : IJobFactory
    {
        private readonly IServiceProvider _serviceProvider;
        public QuartzJobFactory(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
        {
            // GetService returns null for a type that is not registered, so such a job resolves to
            // null.
            return (IJob)_serviceProvider.GetService(bundle.JobDetail.JobType);
        }

        public void ReturnJob(IJob job) { }
    }
}
