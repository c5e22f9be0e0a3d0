/*
 * Runs the storage explorer, reports, passed jobs and active job pages against backups made
 * through the Engine.Agent helper, building each view model directly from the helper's services.
 * BackedUp backs up one folder holding a top-level file and a nested one, and Explorer opens that
 * backup with its only set selected. Desktop supplies the desktop lifetime and save picker that
 * the report export asks for: Run installs them by reflection, runs the export, and removes them
 * again so later tests see the headless application as before.
 */
using System.Diagnostics;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Platform;
using Avalonia.Headless.XUnit;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ClosedXML.Excel;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Agent.UI.ViewModels;
using EvvaTix.SaaS.Backup.Agent.UI.Views;
using Xunit;

namespace EvvaTix.SaaS.Backup.Tests.UI;

using Agent = Engine.Agent;

// The storage explorer, reports, passed jobs and job state pages over versions a real backup to moto S3 made.
public class StoragePagesTests
{
    static async Task<(Agent Agent, string Folder)> BackedUp()
    {
        var agent = new Agent();
        var folder = agent.Folder("src", ("a.txt", "alpha"), ("sub/rapor.txt", "rapor metni"));
        await agent.Get<IBackupFileManager>().ExecuteAsync(agent.FileSet("Belgeler", folder).Id);
        return (agent, folder);
    }

    // The explorer with the set chosen, which opens its latest version.
    static StorageExplorerViewModel Explorer(Agent agent)
    {
        var vm = new StorageExplorerViewModel(agent.Get<StorageExplorerFileService>(), agent.Get<StorageExplorerDatabaseService>(), agent.Get<BackupVersionService>(), agent.Get<DatabaseService>());
        // Choosing the only set opens its latest version, which the restore and delete tests then
        // read through SelectedVersion.
        vm.SelectedDocumentJob = vm.DocumentJobs.Single();
        return vm;
    }

    [AvaloniaFact]
    public async Task Explorer_unlocks_with_the_settings_password_shows_a_selected_files_timeline_and_finds_it_by_name()
    {
        var (agent, _) = await BackedUp();
        agent.Settings.IsExplorerPasswordProtected = true;
        agent.Settings.ExplorerAccessPassword = "gizli";
        agent.Get<DatabaseService>().SaveSettings(agent.Settings);
        var vm = new StorageExplorerViewModel(agent.Get<StorageExplorerFileService>(), agent.Get<StorageExplorerDatabaseService>(), agent.Get<BackupVersionService>(), agent.Get<DatabaseService>());
        // While the explorer is password-protected no sets are listed until it is unlocked.
        Assert.Empty(vm.DocumentJobs);
        vm.InputPassword = "yanlış";
        vm.UnlockCommand.Execute().Subscribe();
        Assert.Equal((true, "Hatalı parola!"), (vm.IsExplorerAccessLocked, vm.ErrorMessage));
        vm.InputPassword = "gizli";
        vm.UnlockCommand.Execute().Subscribe();
        // Running the dispatcher jobs lets the sets load after the right password.
        Dispatcher.UIThread.RunJobs();

        vm.SelectedDocumentJob = Assert.Single(vm.DocumentJobs);
        var version = Assert.Single(vm.BackupVersions);
        Assert.Same(version, vm.SelectedVersion);
        // The tree's selection adds the node; its timeline is the versions holding that file.
        vm.SelectedNodes.Add(vm.FileNodes.Single(n => n.Name == "sub").Children.Single());
        Assert.Equal(version.Id, Assert.Single(vm.TimelineItems).Id);

        // An upper-case query finding rapor.txt shows that the search ignores case and matches
        // part of a name.
        vm.SearchText = "RAPOR";
        vm.SearchCommand.Execute().Subscribe();
        var hit = Assert.Single(vm.SearchResults);
        Assert.Equal(("rapor.txt", version.Id), (hit.Name, hit.VersionId));
    }

    [AvaloniaFact]
    public async Task Restoring_a_file_set_writes_the_source_files_back()
    {
        var (agent, folder) = await BackedUp();
        var vm = Explorer(agent);
        await vm.DownloadFileSetCommand.Execute(vm.SelectedVersion);

        // The restore writes to a folder on the desktop named after the backup set, and the
        // finally block removes it even when an assertion fails.
        var restored = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "ChronoBackup", $"FileSet_{vm.SelectedVersion.BackupSetId}");
        try
        {
            foreach (var name in new[] { "a.txt", "sub/rapor.txt" })
                Assert.Equal(File.ReadAllText(Path.Combine(folder, name)), File.ReadAllText(Path.Combine(restored, name)));
            Assert.Equal(100, vm.Progress);
        }
        finally { Directory.Delete(restored, true); }
    }

    [AvaloniaFact]
    public async Task Deleting_selected_files_then_the_whole_set_removes_the_version_and_its_chunks()
    {
        var (agent, _) = await BackedUp();
        var vm = Explorer(agent);
        var jobId = vm.SelectedDocumentJob.Id;
        // Deleting a.txt from the version leaves only the nested file in it.
        vm.SelectedNodes.Add(vm.FileNodes.Single(n => n.Name == "a.txt"));
        await vm.DeleteSelectedFilesCommand.Execute();
        var version = Assert.Single(agent.Get<BackupVersionService>().GetBackupVersionsByJobId(jobId));
        Assert.Equal("sub/rapor.txt", Assert.Single(version.Files).RelativePath);

        // The remaining file's first chunk is confirmed in the file chunk store first, so its
        // absence afterwards comes from deleting the set.
        Assert.Contains(version.Files[0].Chunks[0].Hash, await agent.StoredChunks("file"));
        await vm.DeleteFileSetCommand.Execute(vm.BackupVersions.Single());
        Assert.Empty(agent.Get<BackupVersionService>().GetBackupVersionsByJobId(jobId));
        Assert.Empty(vm.BackupVersions);
        Assert.DoesNotContain(version.Files[0].Chunks[0].Hash, await agent.StoredChunks("file"));
    }

    [AvaloniaFact]
    public async Task Reports_filter_by_job_name_and_export_the_shown_rows_to_excel()
    {
        var agent = new Agent();
        foreach (var name in new[] { "Belgeler", "Faturalar" })
            await agent.Get<IBackupFileManager>().ExecuteAsync(agent.FileSet(name, agent.Folder(name, ("a.txt", name))).Id);
        var vm = new ReportsViewModel(agent.Get<BackupQueryService>());
        Assert.Equal(2, vm.Reports.Count);

        vm.SearchText = "fatura";
        // Waiting well past the 50 ms delay gives the filter time to run.
        await Task.Delay(300); // the filter waits 50 ms for the typing to stop
        Assert.Equal("Faturalar", Assert.Single(vm.Reports).JobName);

        // Run answers the save picker with this path, so the export writes the workbook here
        // instead of opening a dialog.
        Desktop.SavePath = Path.Combine(agent.Dir, "rapor.xlsx");
        await Desktop.Run(() => vm.ExportCommand.Execute().ToTask());
        using var book = new XLWorkbook(Desktop.SavePath);
        var sheet = book.Worksheet("Raporlar");
        // Column 2 holds the job name, and row 2 being the last used row shows that only the
        // filtered row was exported under the header.
        Assert.Equal(("İş Adı", "Faturalar", 2), (sheet.Cell(1, 2).GetString(), sheet.Cell(2, 2).GetString(), sheet.LastRowUsed()!.RowNumber()));
    }

    [AvaloniaFact]
    public async Task Passed_jobs_scan_finds_the_daily_set_with_no_version_since_its_start_and_reports_it_as_pdf()
    {
        var agent = new Agent();
        await agent.Get<IBackupFileManager>().ExecuteAsync(agent.FileSet("Yapılan", agent.Folder("y", ("a.txt", "a"))).Id);
        // The second set is created but never run, so it has no version since its schedule
        // started.
        var missed = agent.FileSet("Atlanan", agent.Folder("x", ("b.txt", "b")));
        var vm = new PassedJobsViewModel(agent.Get<IPassedJobService>(), agent.Get<BackupQueryService>(), agent.Get<DatabaseService>());
        // The page scans when it opens; its list is shown once the filter has run 50 ms later.
        for (var i = 0; i < 50 && vm.DisplayJobs.Count == 0; i++) await Task.Delay(100);
        // The extra wait lets the filtered list settle after the first rows appear.
        await Task.Delay(200);
        var passed = Assert.Single(vm.DisplayJobs);
        // The planned time is DateTime.Today, midnight of the current day.
        Assert.Equal(("Atlanan", DateTime.Today), (passed.JobName, passed.PlannedExecutionTime));

        var pdf = Path.Combine(agent.Dir, "atlanan.pdf");
        File.WriteAllBytes(pdf, (await agent.Get<IPassedJobService>().GeneratePdfReportAsync(vm.DisplayJobs.ToList()))!);
        // Plain pdftotext output is enough here, as only the job name is looked for.
        using var text = Process.Start(new ProcessStartInfo("pdftotext", $"{pdf} -") { RedirectStandardOutput = true })!;
        Assert.Contains("Atlanan", await text.StandardOutput.ReadToEndAsync());

        // Kept for follow-up: stored, and no longer offered by the next scan.
        await vm.SaveAllCommand.Execute();
        Assert.Equal(missed.Id, Assert.Single(agent.Get<DatabaseService>().GetPassedJobs()).JobId);
        Assert.Empty(vm.DisplayJobs);
    }

    [AvaloniaFact]
    public void A_running_job_is_listed_with_cancel_and_a_failed_one_offers_retry()
    {
        var agent = new Agent();
        var job = agent.FileSet("Belgeler");
        var states = agent.Get<JobStateManager>();
        states.SetRunning(job.Id, "file");
        Assert.Equal(job.Id, Assert.Single(new ActiveJobsViewModel(agent.Get<JobStateQueryService>(), agent.Get<JobExecutionCoordinator>()).ActiveJobs).JobId);
        // While the job is running the detail window shows only a Cancel button; after it fails it
        // shows only Retry.
        Assert.Equal(new object[] { "Cancel" }, Actions());
        states.SetFailed(job.Id, "Disk dolu");
        Assert.Equal(new object[] { "Retry" }, Actions());

        // The buttons of the detail window as the dashboard opens it.
        object?[] Actions()
        {
            var window = new JobDetailWindow { DataContext = new JobDetailViewModel(job.Id, agent.Get<JobStateQueryService>(), agent.Get<DatabaseService>(), agent.Get<JobExecutionCoordinator>(), agent.Get<JobRetryService>()) };
            window.Show();
            // Only visible buttons are collected, so actions hidden in the current state are not
            // counted.
            return window.GetVisualDescendants().OfType<Button>().Where(b => b.IsVisible).Select(b => b.Content).ToArray();
        }
    }
}

/// <summary>
/// A desktop lifetime whose window's save picker answers with SavePath, for the pages' exports.
/// </summary>
public class Desktop : DispatchProxy, IStorageProviderFactory
{
    /// <summary>
    /// Used when the picked file is opened and when its path is asked for; each export test sets it
    /// before calling Run.
    /// </summary>
    public static string SavePath = "";
    /// <summary>
    /// Reported as MainWindow and as the only entry of Windows while Run is in progress.
    /// </summary>
    static Window? _window;
    /// <summary>
    /// The private field behind Application.ApplicationLifetime, written through reflection.
    /// </summary>
    static readonly FieldInfo Lifetime = typeof(Application).GetField("_applicationLifetime", BindingFlags.NonPublic | BindingFlags.Instance)!;

    public static async Task Run(Func<Task> export)
    {
        Bind(new Desktop());
        // The headless application has no lifetime, and the property can no longer be set.
        Lifetime.SetValue(Application.Current, Create(typeof(Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime), typeof(Desktop)));
        _window = new Window();
        try { await export(); }
        finally
        {
            // The lifetime is cleared and the factory unbound even when the export throws.
            Lifetime.SetValue(Application.Current, null);
            Bind(null);
        }
    }

    // AvaloniaLocator.CurrentMutable.Bind<IStorageProviderFactory>().ToConstant(factory), which the
    // reference assemblies hide; a window's storage provider comes from this factory when bound.
    static void Bind(IStorageProviderFactory? factory)
    {
        var locator = typeof(AvaloniaLocator).GetProperty("CurrentMutable")!.GetValue(null)!;
        var helper = locator.GetType().GetMethod("Bind")!.MakeGenericMethod(typeof(IStorageProviderFactory)).Invoke(locator, null)!;
        helper.GetType().GetMethod("ToConstant")!.MakeGenericMethod(typeof(IStorageProviderFactory)).Invoke(helper, new object?[] { factory });
    }

    /// <summary>
    /// Each window gets a new proxy as its storage provider, so its save picker calls also reach
    /// Invoke.
    /// </summary>
    public IStorageProvider CreateProvider(TopLevel topLevel) => Create<IStorageProvider, Desktop>();

    /// <summary>
    /// Calls are answered by member name, covering the lifetime's window properties, the save
    /// picker, and the picked file's OpenWriteAsync and Path; any other call gets null.
    /// </summary>
    protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
    {
        "get_MainWindow" => _window,
        "get_Windows" => new[] { _window! },
        "SaveFilePickerAsync" => Task.FromResult<IStorageFile?>(Create<IStorageFile, Desktop>()),
        "OpenWriteAsync" => Task.FromResult<Stream>(File.Create(SavePath)),
        "get_Path" => new Uri(SavePath),
        _ => null
    };
}
