using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;
using Quartz;
using Quartz.Impl;
using System.Collections.Specialized;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services;

/// <summary>
/// Runs every enabled set on its schedule: one BackupWorkerJob per set, keyed by the set id, with
/// one cron trigger in local time built from the set's schedule fields.
/// </summary>
public class QuartzSchedulerService : IQuartzSchedulerService
{
    // The screens' day names, Monday first.
    private static readonly string[] DayNames = { "Pazartesi", "Salı", "Çarşamba", "Perşembe", "Cuma", "Cumartesi", "Pazar" };

    private readonly IServiceProvider _serviceProvider;
    private readonly DatabaseService _databaseService;
    private readonly JobStateManager _stateManager;
    private IScheduler? _scheduler;
    private string _loadedSchedules = "";

    public QuartzSchedulerService(IServiceProvider serviceProvider, DatabaseService databaseService, JobStateManager stateManager)
    {
        _serviceProvider = serviceProvider;
        _databaseService = databaseService;
        _stateManager = stateManager;
    }

    public bool IsPaused { get; private set; }
    public bool IsStarted => _scheduler != null && _scheduler.IsStarted && !_scheduler.IsShutdown;

    public async Task StartAsync(CancellationToken token)
    {
        // An instance name of its own, so Quartz's scheduler repository hands out a new scheduler.
        var props = new NameValueCollection { ["quartz.scheduler.instanceName"] = "ChronoBackup-" + Guid.NewGuid() };
        _scheduler = await new StdSchedulerFactory(props).GetScheduler(token);
        _scheduler.JobFactory = new QuartzJobFactory(_serviceProvider);
        await LoadJobsFromDatabaseAsync(token);
        await _scheduler.Start(token);
    }

    public async Task LoadJobsFromDatabaseAsync(CancellationToken token)
    {
        var sets = Sets();
        foreach (var (job, jobType) in sets)
        {
            var trigger = BuildTrigger(job);
            if (trigger == null) continue;

            var detail = JobBuilder.Create<BackupWorkerJob>()
                .WithIdentity(job.Id.ToString())
                .UsingJobData("jobType", jobType)
                .Build();
            await _scheduler!.ScheduleJob(detail, new[] { trigger }, true, token);
        }
        _loadedSchedules = Signature(sets);
    }

    /// <summary>
    /// Schedules the sets again only when one was added, changed, disabled or deleted since the
    /// last load, so a trigger about to fire is not replaced for nothing.
    /// </summary>
    public async Task RefreshAsync(CancellationToken token)
    {
        if (Signature(Sets()) == _loadedSchedules) return;

        await _scheduler!.Clear(token);
        await LoadJobsFromDatabaseAsync(token);
        if (IsPaused) await _scheduler.PauseAll(token);
    }

    public async Task ShutdownAsync(CancellationToken token)
    {
        if (_scheduler != null) await _scheduler.Shutdown(false, token);
    }

    public async Task PauseAllAsync()
    {
        await _scheduler!.PauseAll();
        IsPaused = true;
    }

    public async Task ResumeAllAsync()
    {
        await _scheduler!.ResumeAll();
        IsPaused = false;
    }

    /// <summary>
    /// The sets this scheduler is running now are recorded as failed, so after a stop they can be
    /// retried instead of showing as running.
    /// </summary>
    public async Task MarkJobsAsSuspendedAsync()
    {
        foreach (var context in await _scheduler!.GetCurrentlyExecutingJobs())
            _stateManager.SetFailed(Guid.Parse(context.JobDetail.Key.Name), "Askıya alındı");
    }

    private List<(BackupJobBase Job, string JobType)> Sets() =>
        _databaseService.GetDatabaseJobs().Select(j => ((BackupJobBase)j, "database"))
            .Concat(_databaseService.GetDocumentJobs().Select(j => ((BackupJobBase)j, "file")))
            .ToList();

    private static string Signature(List<(BackupJobBase Job, string JobType)> sets) =>
        string.Join(";", sets.Select(s => $"{s.Job.Id}|{s.Job.IsEnabled}|{s.Job.ScheduleType}|{s.Job.StartTime}|{s.Job.StartDate:O}|{s.Job.EndDate:O}|{s.Job.DayOfMonth}|{string.Join(",", s.Job.SelectedDaysOfWeek)}"));

    /// <summary>
    /// Null for a disabled set, a weekly set without a day, or one that would never fire again. A
    /// run missed while paused or stopped is skipped, not made up.
    /// </summary>
    private static ITrigger? BuildTrigger(BackupJobBase job)
    {
        if (!job.IsEnabled) return null;

        var t = job.StartTime;
        var days = job.SelectedDaysOfWeek.Select(d => Array.IndexOf(DayNames, d)).Where(i => i >= 0)
            .Select(i => ((i + 1) % 7 + 1).ToString()).ToList(); // Quartz: 1 = Sunday, 2 = Monday
        string? cron = job.ScheduleType switch
        {
            ScheduleType.Hourly => $"0 {t.Minutes} * * * ?",
            ScheduleType.Daily => $"0 {t.Minutes} {t.Hours} * * ?",
            ScheduleType.Weekly => days.Count > 0 ? $"0 {t.Minutes} {t.Hours} ? * {string.Join(",", days)}" : null,
            ScheduleType.Monthly => $"0 {t.Minutes} {t.Hours} {job.DayOfMonth} * ?",
            _ => null
        };
        if (cron == null) return null;

        // A start date already past would make Quartz fire the missed time at once.
        var builder = TriggerBuilder.Create()
            .WithIdentity(job.Id.ToString())
            .StartAt(job.StartDate.Date > DateTime.Now ? job.StartDate.Date : DateTime.Now)
            .WithCronSchedule(cron, x => x.WithMisfireHandlingInstructionDoNothing());
        // The end date is the last day a run may happen.
        if (job.EndDate.HasValue) builder.EndAt(job.EndDate.Value.Date.AddDays(1));

        var trigger = builder.Build();
        return trigger.GetFireTimeAfter(null) == null ? null : trigger;
    }
}
