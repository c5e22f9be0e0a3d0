/*
 * Runs the agent's server-facing flows end to end: verifying the API key, registering, the startup
 * check for a revoked device, emailing a backup result and syncing the agent database. Each test
 * builds its own service provider from App.Services with the application-data folder redirected,
 * and reads addresses and keys from the environment through Env. Register produces the registered
 * state through the identity service, and Until waits on busy flags that the view models clear
 * asynchronously.
 */
using System.Reactive.Linq;
using Avalonia.Headless.XUnit;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Security;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Agent.UI;
using EvvaTix.SaaS.Backup.Agent.UI.Services;
using EvvaTix.SaaS.Backup.Agent.UI.ViewModels;
using EvvaTix.SaaS.Backup.Shared.Dtos;
using EvvaTix.SaaS.Backup.Shared.Models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static EvvaTix.SaaS.Backup.Tests.Engine.Agent;

namespace EvvaTix.SaaS.Backup.Tests.UI;

/// <summary>
/// The jobs against the SaaS API stand-in and moto that tests/run.sh starts: each test runs the
/// program's services as App composes them, over a LiteDB file in a fresh application-data folder.
/// </summary>
public class SaaSJobsTests
{
    static IServiceProvider NewProgram()
    {
        // The variable has to be set before the provider is built, so the composed services place
        // their data file in the new folder.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("chrono-saas").FullName);
        return App.Services().BuildServiceProvider();
    }

    /// <summary>A device registered with the stand-in, as the registration screen leaves it.</summary>
    static async Task Register(IServiceProvider sp, string deviceId = "")
    {
        var settings = new AppSettings { ApiBaseUrl = Env("SAAS_URL"), ApiKey = Guid.Parse(Env("SAAS_API_KEY")), DeviceId = deviceId, UserFullName = "Ayşe Yılmaz", UserEmail = "ayse@example.com" };
        Assert.True((await sp.GetRequiredService<IAgentIdentityService>().RegisterAsync(settings)).Success);
    }

    static async Task Until(Func<bool> done)
    {
        // Polls every 50 ms for at most 200 rounds, about ten seconds, and returns quietly on
        // timeout, leaving the next assertion to fail.
        for (var i = 0; i < 200 && !done(); i++) await Task.Delay(50);
    }

    [AvaloniaFact]
    public async Task Verify_on_settings_accepts_the_good_key_and_shows_why_a_wrong_one_is_refused()
    {
        var sp = NewProgram();
        var vm = sp.GetRequiredService<SettingsViewModel>();
        // The trailing slash checks that a base URL ending in '/' still verifies.
        vm.ApiBaseUrl = Env("SAAS_URL") + "/";
        // A random Guid is a well-formed key that verification refuses, and the reason must reach
        // the status message.
        vm.ApiKey = Guid.NewGuid().ToString();
        await vm.VerifyApiCommand.Execute();
        Assert.False(vm.IsApiVerified);
        Assert.Contains("Geçersiz API anahtarı", vm.StatusMessage);

        vm.ApiKey = Env("SAAS_API_KEY");
        await vm.VerifyApiCommand.Execute();
        // Checking the stored settings as well as the view model shows that verification persists
        // its flag and the agent token.
        var stored = sp.GetRequiredService<DatabaseService>().GetSettings();
        Assert.True(vm.IsApiVerified && stored.IsApiVerified);
        Assert.NotEmpty(stored.AgentToken);
    }

    [AvaloniaFact]
    public async Task Registration_stores_the_tenant_and_keys_and_a_restarted_form_keeps_the_device()
    {
        var sp = NewProgram();
        var db = sp.GetRequiredService<DatabaseService>();
        var vm = sp.GetRequiredService<RegistrationViewModel>();
        var about = sp.GetRequiredService<AboutViewModel>();
        about.Activate();
        Assert.Equal("1.0.0", about.AppVersion);
        var settings = sp.GetRequiredService<SettingsViewModel>();
        settings.ApiBaseUrl = Env("SAAS_URL");
        settings.ApiKey = Env("SAAS_API_KEY");
        await settings.VerifyApiCommand.Execute();

        // The form may still be busy loading when created, so the test waits before calling
        // OnViewAppeared and registering.
        await Until(() => !vm.IsBusy);
        vm.OnViewAppeared();
        (vm.UserFullName, vm.UserEmail, vm.UserPhone) = ("Ayşe Yılmaz", "ayse@example.com", "532 123 45 67");
        await vm.RegisterSaaSCommand.Execute();
        var registered = db.GetSettings();
        Assert.True(registered.IsClientRegistered, vm.StatusMessage);
        Assert.True(Guid.TryParse(registered.TenantId, out _));
        Assert.Equal(("test", "test", Env("S3_URL")), (registered.CloudAccessKey, registered.CloudSecretKey, registered.CloudEndpoint));

        // A second instance built from the same provider acts as the reopened form and must show
        // the stored device id rather than a new one.
        var restarted = ActivatorUtilities.CreateInstance<RegistrationViewModel>(sp);
        Assert.Equal(registered.DeviceId, restarted.DeviceId);
        await Until(() => !restarted.IsBusy);
        await restarted.UpdateLocalSettingsCommand.Execute();
        var sealedSettings = db.GetSettings();
        Assert.Equal((registered.DeviceId, registered.AgentToken, "1.0.0"), (sealedSettings.DeviceId, sealedSettings.AgentToken, sealedSettings.ApplicationVersion));
    }

    [AvaloniaFact]
    public async Task A_revoked_device_fails_the_startup_check()
    {
        var sp = NewProgram();
        // Registering with the revoked device id from the environment makes the startup check
        // throw with that code.
        await Register(sp, Env("SAAS_REVOKED_DEVICE"));
        var ex = await Assert.ThrowsAsync<SecurityException>(() => sp.GetRequiredService<AgentStartupSecurityService>().CheckAsync());
        Assert.Equal("SEC-AGENT_REVOKED", ex.Code);
    }

    [AvaloniaFact]
    public async Task The_email_action_of_a_backup_result_publishes_it()
    {
        var sp = NewProgram();
        await Register(sp);
        var job = "job-" + Guid.NewGuid();
        var result = new BackupResultDto { JobName = job, Items = { new() { ItemName = "a.txt", IsSuccess = true } }, TotalItems = 1, SuccessCount = 1 };
        await ActivatorUtilities.CreateInstance<BackupResultViewModel>(sp, result).EmailResultCommand.Execute();
        // A unique job name picks out this test's publish line among the lines of the file named
        // by VATAN_RECORD.
        Assert.Contains(File.ReadLines(Env("VATAN_RECORD")), l => l.Contains("publish-backup-result") && l.Contains(job) && l.Contains("ayse@example.com"));
    }

    [AvaloniaFact]
    public async Task The_sync_page_uploads_the_agent_database_after_registration_in_the_same_run()
    {
        var sp = NewProgram();
        // The view model is created before registration, so the sync has to pick up the
        // registration when it runs, not when the view model is built.
        var vm = sp.GetRequiredService<SyncStatusViewModel>();
        await Register(sp);
        await vm.RunSyncCommand.Execute();

        var s = sp.GetRequiredService<DatabaseService>().GetSettings();
        Assert.NotNull(s.LastSyncDate);
        Assert.NotEmpty(s.LastConfigHash);
        // The uploaded database is looked up in chunk storage under the tenant, the device and the
        // agentdb category.
        Assert.NotEmpty(await sp.GetRequiredService<IChunkStorage>().ListChunksAsync(s.TenantId, "", s.DeviceId, "", "agentdb"));

        // A second run after the first has ended syncs again.
        await vm.RunSyncCommand.Execute();
        // A changed date shows the second run was not skipped.
        Assert.NotEqual(s.LastSyncDate, sp.GetRequiredService<DatabaseService>().GetSettings().LastSyncDate);
    }
}
