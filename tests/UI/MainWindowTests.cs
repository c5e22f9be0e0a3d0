/*
 * Starts the program's App on the headless platform and steps the main window's navigation command
 * through every page, checking that each page is shown by its matching view. The assembly
 * attribute names HeadlessApp as the test application, so its builder runs before any AvaloniaFact
 * test here.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using Avalonia.VisualTree;
using EvvaTix.SaaS.Backup.Agent.UI;
using EvvaTix.SaaS.Backup.Agent.UI.ViewModels;
using EvvaTix.SaaS.Backup.Agent.UI.Views;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(EvvaTix.SaaS.Backup.Tests.UI.HeadlessApp))]

namespace EvvaTix.SaaS.Backup.Tests.UI;

public class HeadlessApp
{
    // The program's App, headless; its data file goes to a fresh folder instead of the user's.
    public static AppBuilder BuildAvaloniaApp()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("chrono-ui").FullName);
        return AppBuilder.Configure<App>().UseReactiveUI().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }
}

public class MainWindowTests
{
    [AvaloniaFact]
    public void Every_page_of_the_navigation_shows_its_view()
    {
        var vm = App.ServiceProvider!.GetRequiredService<MainWindowViewModel>();
        var window = new MainWindow { DataContext = vm };
        window.Show();

        // The file sets page is DocumentSetsView.
        foreach (var page in new[] { "Reports", "ActiveJobs", "PassedJobs", "Registration", "Settings", "SyncStatus", "FileSets", "DatabaseSets", "StorageExplorer", "About", "Dashboard" })
        {
            vm.NavigateCommand.Execute(page).Subscribe();
            // Running the queued dispatcher jobs lets the content control apply its template
            // before the visual tree is searched.
            Dispatcher.UIThread.RunJobs();
            // Single fails the test if no control, or more than one, hosts the current page.
            var host = window.GetVisualDescendants().OfType<ContentControl>().Single(c => c.Content == vm.CurrentPage);
            Assert.Equal((page == "FileSets" ? "DocumentSets" : page) + "View", host.Presenter!.Child!.GetType().Name);
        }
    }
}
