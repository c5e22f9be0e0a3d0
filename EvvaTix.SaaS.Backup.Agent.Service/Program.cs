using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Security;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Infrastructure;
using EvvaTix.SaaS.Backup.Infrastructure.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace EvvaTix.SaaS.Backup.Agent.Service;

/// <summary>
/// The background agent: runs the scheduled sets, writes the heartbeat the dashboard watches,
/// follows the dashboard's pause and checks the device's standing, until it is stopped.
/// </summary>
public static class Program
{
    /// <summary>
    /// What only this program runs, on top of AddChronoBackupAgent, the composition the UI uses too
    /// (its IUserDecisionService is the silent one): the scheduler and its job, the heartbeat, the
    /// device watchdog and its SaaS client, and console logging.
    /// </summary>
    public static IServiceCollection AddAgentService(this IServiceCollection services)
    {
        services.AddLogging(b => b.AddSimpleConsole(o => o.TimestampFormat = "yyyy-MM-dd HH:mm:ss ").AddFilter("System.Net.Http", LogLevel.Warning));
        services.AddSingleton<IQuartzSchedulerService, QuartzSchedulerService>();
        services.AddTransient<BackupWorkerJob>();
        services.AddHttpClient<AgentHeartbeatService>();
        services.AddSingleton<AgentCredentialStore>();
        services.AddSingleton<IAgentSecurityService, AgentSecurityService>();
        services.AddSingleton<AgentSecurityWatchdog>();
        // AgentSecurityService's client: the SaaS API with the agent token, as registration stored them.
        services.AddHttpClient("saas", (sp, http) =>
        {
            var settings = sp.GetRequiredService<DatabaseService>().GetSettings();
            http.BaseAddress = new Uri(settings.ApiBaseUrl.TrimEnd('/') + "/");
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", settings.AgentToken);
        });
        return services;
    }

    public static async Task Main()
    {
        using var sp = new ServiceCollection().AddChronoBackupAgent().AddAgentService().BuildServiceProvider();
        var log = sp.GetRequiredService<ILoggerFactory>().CreateLogger("EvvaTix.SaaS.Backup.Agent.Service");
        var database = sp.GetRequiredService<DatabaseService>();
        var heartbeat = sp.GetRequiredService<AgentHeartbeatService>();
        var scheduler = sp.GetRequiredService<IQuartzSchedulerService>();

        using var stop = new CancellationTokenSource();
        using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Cancel(); });
        using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Cancel(); });

        await scheduler.StartAsync(stop.Token);
        _ = RunWatchdogAsync(sp, log, stop.Token);
        log.LogInformation("Agent started");

        try
        {
            // Every 5 s, well inside the dashboard's 30 s heartbeat window.
            while (true)
            {
                heartbeat.SendLocalHeartbeat();
                var paused = database.GetSettings().IsServicePaused;
                if (paused != scheduler.IsPaused)
                {
                    await (paused ? scheduler.PauseAllAsync() : scheduler.ResumeAllAsync());
                    log.LogInformation(paused ? "Scheduler paused" : "Scheduler resumed");
                }
                await scheduler.RefreshAsync(stop.Token);
                await Task.Delay(TimeSpan.FromSeconds(5), stop.Token);
            }
        }
        catch (OperationCanceledException) { }

        await scheduler.MarkJobsAsSuspendedAsync();
        await scheduler.ShutdownAsync(CancellationToken.None);
        log.LogInformation("Agent stopped");
    }

    /// <summary>
    /// The watchdog ends at its first failed check (not registered yet, SaaS unreachable), so it is
    /// started again after its own 2 minute wait.
    /// </summary>
    private static async Task RunWatchdogAsync(IServiceProvider sp, ILogger log, CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            try
            {
                await sp.GetRequiredService<AgentSecurityWatchdog>().RunAsync(ct);
            }
            catch (Exception ex) when (!ct.IsCancellationRequested)
            {
                log.LogWarning("Device check failed: {message}", ex.Message);
                await Task.Delay(TimeSpan.FromMinutes(2), ct).ContinueWith(_ => { });
            }
            catch (OperationCanceledException) { }
        }
    }
}
