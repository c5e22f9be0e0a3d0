/*
 * Replaces an installed agent's files with new ones and relaunches its UI: it ends the UI and
 * service processes, copies the source folder over the target, marks both programs executable
 * outside Windows, then starts the UI.
 */
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace EvvaTix.SaaS.Backup.Agent.Updater
{
    class Program
    {
        static void Main(string[] args)
        {
            // args[0] is never read, so fewer than three arguments means no source or target.
            if (args.Length < 3)
                return;

            string source = args[1];
            string target = args[2];

            Thread.Sleep(2000);

            // Processes end before copying because Windows cannot overwrite a running executable.
            Kill("EvvaTix.SaaS.Backup.Agent.UI");
            Kill("EvvaTix.SaaS.Backup.Agent.Service");

            // Only top-level files are copied, overwriting same-named ones.
            foreach (var file in Directory.GetFiles(source))
            {
                var dest = Path.Combine(target, Path.GetFileName(file));
                File.Copy(file, dest, true);
            }

            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Each chmod is awaited, so the UI never starts unmarked.
                Run("chmod", "+x \"" + Path.Combine(target, "EvvaTix.SaaS.Backup.Agent.UI") + "\"");
                Run("chmod", "+x \"" + Path.Combine(target, "EvvaTix.SaaS.Backup.Agent.Service") + "\"");
            }

            Start(Path.Combine(target, GetExe("EvvaTix.SaaS.Backup.Agent.UI")));
        }

        static void Kill(string name)
        {
            foreach (var p in Process.GetProcessesByName(name))
            {
                // Failures are ignored so one process cannot halt the update.
                try { p.Kill(); p.WaitForExit(); }
                catch { }
            }
        }

        static void Start(string path)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = path,
                UseShellExecute = true
            });
        }

        static string GetExe(string name)
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                ? name + ".exe"
                : name;
        }

        static void Run(string cmd, string args)
        {
            // Process.Start may return null; then nothing is awaited.
            Process.Start(cmd, args)?.WaitForExit();
        }
    }
}
