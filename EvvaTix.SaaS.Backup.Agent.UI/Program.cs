using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using Avalonia.Controls.ApplicationLifetimes;
using EvvaTix.SaaS.Backup.Agent.UI.Helper;

namespace EvvaTix.SaaS.Backup.Agent.UI;

class Program
{
    // Initialization code. Don't use any Avalonia, third-party APIs or any
    // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
    // yet, and AppMain won't be called on the UI thread.
    [STAThread]
    public static void Main(string[] args)
    {
        // Both the service start and the UI run sit in one try block. A failure starting the
        // service skips the UI, and any exception is written to the console; a failed start of a
        // version the updater just installed counts against it and rolls back.
        try
        {
            // Embedded UI ise Arka Planda Ajanı Uyandır
            ServiceManager.StartService();

            // Closing the main window ends the app, even while other windows are still open.
            BuildAvaloniaApp().StartWithClassicDesktopLifetime(args, ShutdownMode.OnMainWindowClose);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Startup Error: {ex}");
            new Services.UpdateSuccessService().MarkFailure();
        }
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace()
            .UseReactiveUI();
}
