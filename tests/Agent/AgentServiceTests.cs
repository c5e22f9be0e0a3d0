/*
 * Each scheduler test saves backup sets through DatabaseService, runs IQuartzSchedulerService and
 * then checks Quartz directly. The Quartz helper finds the running scheduler that holds a job
 * keyed by the set id, Trigger takes that job's one trigger, and Next computes the local time it
 * should fire. The last test instead launches the built service executable over an empty config
 * home and polls its LiteDB file for a heartbeat.
 */
using System.Diagnostics;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Agent.Service;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;
using Quartz;
using Quartz.Impl;
using Xunit;

namespace EvvaTix.SaaS.Backup.Tests.AgentService;

using Agent = Engine.Agent;

// The background agent program: its services as it joins them, over a temp LiteDB file and moto S3.
public class AgentServiceTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own agent and directory.
    /// </summary>
    readonly Agent _agent = new(add: services => services.AddAgentService());

    DatabaseService Db => _agent.Get<DatabaseService>();
    IQuartzSchedulerService Scheduler => _agent.Get<IQuartzSchedulerService>();

    /// <summary>
    /// Saves a document set with a fresh id, a 03:15 start and the agent's directory as a source;
    /// the callback edits the job before the save.
    /// </summary>
    DocumentJob FileSet(Action<DocumentJob> with)
    {
        var id = Guid.NewGuid();
        var job = new DocumentJob { Id = id, JobName = $"Belgeler {id}", StartTime = new(3, 15, 0), SourcePaths = { _agent.Dir } };
        with(job);
        Db.SaveDocumentJob(job);
        return job;
    }

    /// <summary>The Quartz scheduler holding the set's job, or null.</summary>
    static async Task<IScheduler?> Quartz(Guid set)
    {
        // GetAllSchedulers lists the schedulers Quartz registered in this process, so the
        // service's scheduler is found by job key alone.
        foreach (var q in await new StdSchedulerFactory().GetAllSchedulers())
            if (!q.IsShutdown && await q.CheckExists(new JobKey(set.ToString()))) return q;
        return null;
    }

    /// <summary>
    /// Single throws unless the job has exactly one trigger; a set that no running scheduler holds
    /// throws on the null scheduler.
    /// </summary>
    static async Task<ITrigger> Trigger(Guid set) => (await (await Quartz(set))!.GetTriggersOfJob(new JobKey(set.ToString()))).Single();

    /// <summary>
    /// Takes the first of today plus at and the next seven days that is later than now and falls on
    /// a listed weekday, if any. Eight days cover a weekly time already past today: Monday only,
    /// checked on a Monday after the time, gives i = 7.
    /// </summary>
    static DateTime Next(TimeSpan at, params DayOfWeek[] days) =>
        Enumerable.Range(0, 8).Select(i => DateTime.Today.AddDays(i) + at).First(d => d > DateTime.Now && (days.Length == 0 || days.Contains(d.DayOfWeek)));

    [Fact]
    public async Task Each_enabled_set_gets_a_trigger_on_its_schedule_and_a_disabled_set_none()
    {
        var daily = FileSet(_ => { });
        // The assertion below expects its two day names to schedule Monday and Friday.
        var weekly = new DatabaseJob { Id = Guid.NewGuid(), JobName = "Muhasebe", ScheduleType = ScheduleType.Weekly, StartTime = new(21, 30, 0), SelectedDaysOfWeek = { "Pazartesi", "Cuma" } };
        Db.SaveDatabaseJob(weekly);
        var off = FileSet(j => j.IsEnabled = false);
        await Scheduler.StartAsync(default);

        Assert.Equal(Next(daily.StartTime), (await Trigger(daily.Id)).GetNextFireTimeUtc()!.Value.LocalDateTime);
        var t = await Trigger(weekly.Id);
        Assert.Equal(Next(weekly.StartTime, DayOfWeek.Monday, DayOfWeek.Friday), t.GetNextFireTimeUtc()!.Value.LocalDateTime);
        Assert.Equal("database", (await (await Quartz(weekly.Id))!.GetJobDetail(t.JobKey))!.JobDataMap.GetString("jobType"));
        // A disabled set is left out, so no running scheduler holds a job with its key.
        Assert.Null(await Quartz(off.Id));
        await Scheduler.ShutdownAsync(default);
    }

    [Fact]
    public async Task Pause_stops_the_triggers_also_of_a_set_added_meanwhile_and_resume_restarts_them()
    {
        var first = FileSet(j => j.ScheduleType = ScheduleType.Hourly);
        await Scheduler.StartAsync(default);
        await Scheduler.PauseAllAsync();
        // Added while paused and picked up by RefreshAsync, so its new trigger must start paused
        // too.
        var added = FileSet(j => j.ScheduleType = ScheduleType.Monthly);
        await Scheduler.RefreshAsync(default);

        var q = (await Quartz(first.Id))!;
        // Both states are read from the first set's scheduler, so the added set must land in that
        // same scheduler.
        async Task<TriggerState[]> States() => new[] { await q.GetTriggerState((await Trigger(first.Id)).Key), await q.GetTriggerState((await Trigger(added.Id)).Key) };
        Assert.Equal(new[] { TriggerState.Paused, TriggerState.Paused }, await States());
        await Scheduler.ResumeAllAsync();
        Assert.Equal(new[] { TriggerState.Normal, TriggerState.Normal }, await States());
        await Scheduler.ShutdownAsync(default);
    }

    [Theory]
    [InlineData(true, BackupJobStatus.Completed)]
    [InlineData(false, BackupJobStatus.Failed)]
    public async Task A_triggered_file_set_runs_its_backup_and_ends_in_job_states(bool sourceExists, BackupJobStatus expected)
    {
        var source = Path.Combine(_agent.Dir, "kaynak");
        // The source exists only in the passing case, so the failing case backs up a missing path.
        if (sourceExists) File.WriteAllText(Path.Combine(Directory.CreateDirectory(source).FullName, "a.txt"), "alpha");
        // A cloud set, as the file set screen saves it: no destination folder.
        var set = FileSet(j => (j.SourcePaths, j.BackupTargetType) = (new() { source }, BackupTargetType.Cloud));
        await Scheduler.StartAsync(default);

        await (await Quartz(set.Id))!.TriggerJob(new JobKey(set.Id.ToString()));
        JobState? state = null;
        // Polls every 100 ms up to 300 times (30 s). state?.IsRunning != false holds while there
        // is no state yet or the job still runs, so the loop ends at the first finished state.
        for (int i = 0; i < 300 && state?.IsRunning != false; i++)
        {
            await Task.Delay(100);
            state = _agent.Get<JobStateQueryService>().Get(set.Id);
        }
        Assert.Equal(expected, state!.Status);
        Assert.Equal(sourceExists ? 1 : 0, Db.GetDocumentBackupHistory(set.Id).Count);
        await Scheduler.ShutdownAsync(default);
    }

    [Fact]
    public async Task The_program_started_as_a_process_writes_a_fresh_heartbeat()
    {
        // Its data file goes under XDG_CONFIG_HOME (APPDATA on Windows).
        var home = Directory.CreateTempSubdirectory("chrono-agent-home").FullName;
        var db = Path.Combine(home, "EvvaTix", "BackupAgent", "EvvaTixAgent.db");
        var psi = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "EvvaTix.SaaS.Backup.Agent.Service.exe" : "EvvaTix.SaaS.Backup.Agent.Service"));
        // One temp home in both variables covers either platform and keeps the run away from the
        // user's real agent data.
        psi.Environment["XDG_CONFIG_HOME"] = psi.Environment["APPDATA"] = home;
        var started = DateTime.UtcNow;
        using var agent = Process.Start(psi)!;
        try
        {
            DateTime? beat = null;
            // Polls every 200 ms up to 150 times (30 s); the using var closes each context at the
            // end of its round, so the file is not held open between reads.
            for (int i = 0; i < 150 && beat == null; i++)
            {
                await Task.Delay(200);
                if (!File.Exists(db)) continue;
                using var ctx = new LocalDbContext(db);
                beat = new DatabaseService(ctx).GetSettings().LastHeartbeat;
            }
            Assert.InRange(beat!.Value.ToUniversalTime(), started, DateTime.UtcNow);
            // The dashboard finds the agent by this process name.
            Assert.Contains(Process.GetProcessesByName("EvvaTix.SaaS.Backup.Agent.Service"), p => p.Id == agent.Id);
        }
        finally { agent.Kill(); }
    }
}
