using Avalonia.Headless.XUnit;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Agent.UI;
using EvvaTix.SaaS.Backup.Agent.UI.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace EvvaTix.SaaS.Backup.Tests.UI;

// The update flow against the SaaS stand-in, which serves the version folders under UPDATES_DIR.
public class UpdateTests
{
    static readonly string Updates = Environment.GetEnvironmentVariable("UPDATES_DIR") ?? "/tmp/chrono-updates";
    static readonly Version Running = typeof(UpdateService).Assembly.GetName().Version!;

    // Offers this version alone on the stand-in at the stored update address; packages go to a fresh folder.
    static UpdateService Offer(Version version)
    {
        if (Directory.Exists(Updates)) Directory.Delete(Updates, true);
        Directory.CreateDirectory(Path.Combine(Updates, version.ToString()));
        File.WriteAllText(Path.Combine(Updates, version.ToString(), "EvvaTix.SaaS.Backup.Agent.UI"), version.ToString());
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("chrono-data").FullName);
        var db = App.ServiceProvider!.GetRequiredService<DatabaseService>();
        var settings = db.GetSettings();
        settings.ApplicationUpdateUrl = (Environment.GetEnvironmentVariable("VATAN_URL") ?? "http://127.0.0.1:5070/") + "updates";
        db.SaveSettings(settings);
        return App.ServiceProvider!.GetRequiredService<UpdateService>();
    }

    [AvaloniaFact]
    public async Task CheckAsync_is_true_only_for_a_version_newer_than_the_running_one()
    {
        Assert.True(await Offer(new Version(Running.Major, Running.Minor + 1, 0)).CheckAsync());
        Assert.False(await Offer(Running).CheckAsync());
    }

    [AvaloniaFact]
    public async Task DownloadAndApplyAsync_unpacks_the_package_and_starts_the_updater_it_holds()
    {
        var version = new Version(Running.Major + 1, 0, 0);
        var updates = Offer(version);
        // The program's folder is an empty temporary one; the package's updater only writes down its arguments.
        var app = Directory.CreateTempSubdirectory("chrono-app").FullName + "/";
        File.WriteAllText(Path.Combine(Updates, version.ToString(), "EvvaTix.SaaS.Backup.Agent.Updater"), $"#!/bin/sh\nprintf '%s\\n' \"$@\" > {app}a && mv {app}a {app}args\n");
        var baseDirectory = AppContext.BaseDirectory;
        AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", app);
        try
        {
            Assert.True(await updates.CheckAsync());
            Assert.True(await updates.DownloadAndApplyAsync());
        }
        finally { AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", baseDirectory); }

        var package = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ChronoBackup", "packages", version.ToString());
        Assert.Equal(version.ToString(), File.ReadAllText(Path.Combine(package, "EvvaTix.SaaS.Backup.Agent.UI")));
        for (var i = 0; i < 50 && !File.Exists(app + "args"); i++) await Task.Delay(100);
        Assert.Equal(new[] { "update", package, app }, File.ReadAllLines(app + "args"));

        // Each start of that version failing before its window opens counts against it; the third blocks it.
        for (var i = 0; i < 3; i++) new UpdateSuccessService().MarkFailure();
        Assert.False(await updates.CheckAsync());
    }
}
