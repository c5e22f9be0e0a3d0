using System;
using System.Diagnostics;
using System.IO;

namespace EvvaTix.SaaS.Backup.Agent.UI.Helper;

public static class ServiceManager
{
    private const string ServiceProcessName = "EvvaTix.SaaS.Backup.Agent.Service";

    /// <summary>
    /// Wakes the background agent program lying beside the UI when it is not running. It never
    /// throws: Program.Main skips the UI on any exception, so a failure is only written out.
    /// </summary>
    public static void StartService()
    {
        try
        {
            var servicePath = Path.Combine(AppContext.BaseDirectory,
                OperatingSystem.IsWindows() ? ServiceProcessName + ".exe" : ServiceProcessName);

            // No agent program beside the UI (a development run) or one already running: nothing to do.
            if (!File.Exists(servicePath) || Process.GetProcessesByName(ServiceProcessName).Length > 0)
                return;

            Process.Start(new ProcessStartInfo
            {
                FileName = servicePath,
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = AppContext.BaseDirectory
            });
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Servis başlatılamadı: {ex.Message}");
        }
    }
}
