/*
 * Drives the file set and database set view models as the program composes them, with chunk
 * uploads sent to the S3 endpoint and bucket given by the environment. Every window other than the
 * main window is recorded in Opened and closed on a later dispatcher turn, so message boxes and
 * the result dialog neither block a test nor escape inspection. A test adds a set, changes it,
 * saves it, and then builds a new view model from the same provider to check what was stored.
 */
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using EvvaTix.SaaS.Backup.Agent.UI;
using EvvaTix.SaaS.Backup.Agent.UI.ViewModels;
using EvvaTix.SaaS.Backup.Agent.UI.Views;
using EvvaTix.SaaS.Backup.Infrastructure.Minio;
using EvvaTix.SaaS.Backup.Shared.Enums;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static EvvaTix.SaaS.Backup.Tests.Engine.Agent;

namespace EvvaTix.SaaS.Backup.Tests.UI;

/// <summary>
/// The file set and database set screens, as App composes them over a LiteDB file in a fresh
/// application-data folder, the chunks going to the moto S3 and the databases being the servers that
/// tests/run.sh starts. The windows they open (message boxes, the result dialog) are kept and closed.
/// </summary>
public class SetsTests
{
    /// <summary>
    /// Shared by all tests in the class; the duplicate-name test clears it first because it counts
    /// windows by title.
    /// </summary>
    static readonly List<Window> Opened = [];

    /// <summary>
    /// The static constructor registers the class handler once, however many tests run.
    /// </summary>
    static SetsTests() => Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) =>
    {
        if (w is MainWindow) return;
        Opened.Add(w);
        // Posting the close instead of closing inside the open event lets the window finish
        // opening first.
        Dispatcher.UIThread.Post(w.Close);
    });

    static IServiceProvider NewProgram()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("chrono-sets").FullName);
        // Registering the uploader again makes the test credentials and bucket the ones the
        // services receive, as the last registration of a type wins in
        // Microsoft.Extensions.DependencyInjection.
        return App.Services().AddSingleton(_ => new MinioUploader("test", "test", Env("S3_URL"), Env("S3_BUCKET"))).BuildServiceProvider();
    }

    [AvaloniaFact]
    public async Task A_saved_file_set_is_listed_keeps_its_ticked_days_and_survives_a_reload()
    {
        var sp = NewProgram();
        var vm = sp.GetRequiredService<DocumentSetsViewModel>();
        await vm.AddNewJobCommand.Execute();
        var job = vm.SelectedJob!;
        job.ScheduleType = ScheduleType.Weekly;
        // Index 2 of the day list is the day the reload reports as its only selected day,
        // Wednesday.
        job.DaysOfWeek[2].IsSelected = true;
        await vm.SaveJobCommand.Execute();

        Assert.Contains(job, vm.DocumentJobs);
        // Clearing and reselecting the job shows that changing the selection keeps its ticked
        // days.
        vm.SelectedJob = null;
        vm.SelectedJob = job;
        Assert.True(job.DaysOfWeek[2].IsSelected);
        var reloaded = Assert.Single(ActivatorUtilities.CreateInstance<DocumentSetsViewModel>(sp).DocumentJobs);
        Assert.Equal((job.Id, "Çarşamba"), (reloaded.Id, Assert.Single(reloaded.SelectedDaysOfWeek)));
    }

    [AvaloniaFact]
    public async Task A_second_set_with_the_same_name_is_refused_with_a_message_and_the_screen_goes_on()
    {
        var sp = NewProgram();
        var files = sp.GetRequiredService<DocumentSetsViewModel>();
        var databases = sp.GetRequiredService<DatabaseSetsViewModel>();
        Opened.Clear();
        // Two rounds with the default names give each screen one duplicate, so two error boxes
        // open and each list keeps a single set.
        for (var i = 0; i < 2; i++)
        {
            await files.AddNewJobCommand.Execute();
            await files.SaveJobCommand.Execute();
            await databases.AddNewJobCommand.Execute();
            await databases.SaveJobCommand.Execute();
        }

        Assert.Equal(2, Opened.Count(w => w.Title == "Kayıt Hatası"));
        Assert.Equal((1, 1), (files.DocumentJobs.Count, databases.DatabaseJobs.Count));
        // The refused set stays selected, so renaming it and saving again adds it as a second set.
        files.SelectedJob!.JobName = "İkinci Set";
        await files.SaveJobCommand.Execute();
        Assert.Equal(2, files.DocumentJobs.Count);
    }

    [AvaloniaFact]
    public async Task A_postgresql_set_lists_the_servers_databases_and_keeps_its_own_port_and_db2_instance()
    {
        var sp = NewProgram();
        var vm = sp.GetRequiredService<DatabaseSetsViewModel>();
        await vm.AddNewJobCommand.Execute();
        vm.DatabaseType = DatabaseType.PostgreSql;
        var job = vm.SelectedJob;
        (job.ServerAddress, job.Port, job.Username, job.Password) = (Env("PG_HOST"), int.Parse(Env("PG_PORT")), Env("PG_USER"), Env("PG_PASSWORD"));
        // Testing the connection fills FoundDatabases from the server, which must include
        // chrono_test.
        await vm.TestConnectionCommand.Execute();
        Assert.Contains(job.FoundDatabases, d => d.Name == "chrono_test");

        (job.Port, job.Db2Instance) = (6543, "YEDEK");
        await vm.SaveJobCommand.Execute();
        var reloaded = ActivatorUtilities.CreateInstance<DatabaseSetsViewModel>(sp);
        reloaded.SelectedJob = Assert.Single(reloaded.DatabaseJobs);
        Assert.Equal((DatabaseType.PostgreSql, 6543, "YEDEK"), (reloaded.DatabaseType, reloaded.SelectedJob.Port, reloaded.SelectedJob.Db2Instance));
    }

    [AvaloniaFact]
    public async Task Run_now_on_a_file_set_shows_a_result_counting_its_files_and_the_stored_status()
    {
        var vm = NewProgram().GetRequiredService<DocumentSetsViewModel>();
        var folder = Directory.CreateTempSubdirectory("chrono-files").FullName;
        foreach (var name in new[] { "a.txt", "b.txt", "c.txt" })
            File.WriteAllText(Path.Combine(folder, name), "içerik " + name);
        await vm.AddNewJobCommand.Execute();
        vm.SelectedJob!.SourcePaths.Add(folder);
        vm.SelectedJob.DestinationPath = folder + "-kopya";
        await vm.SaveJobCommand.Execute();
        await vm.RunNowCommand.Execute();

        var result = (BackupResultViewModel)Opened.OfType<BackupResultDialog>().Last().DataContext!;
        // The counts come from the view model of the last result dialog that the window handler
        // recorded.
        Assert.Equal((3, 3, 0), (result.TotalItems, result.SuccessCount, result.FailedCount));
        Assert.Equal(BackupJobStatus.Completed, vm.SelectedJob!.LastStatus);
        Assert.NotEqual("-", vm.FormattedLastRun);
    }
}
