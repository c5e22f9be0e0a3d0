/*
 * Finds version-named package folders under the local ChronoBackup packages directory and picks
 * the second-newest as the rollback target. It then starts that folder's executable through the
 * shell and ends the current process. If the directory is missing, there are fewer than two
 * folders, or no executable is found, it simply returns. Exceptions are written to the console and
 * not rethrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

public class RollbackService
{
    public void Rollback()
    {
        try
        {
            Console.WriteLine("🔥 Manual rollback başlıyor");

            var root = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "ChronoBackup",
                "packages");

            if (!Directory.Exists(root))
                return;

            // Folders are named by version and ordered by it, newest first, so 1.0.10 comes before
            // 1.0.9; the first is taken to be the running version.
            var versions = Directory.GetDirectories(root)
                .OrderByDescending(x => Version.TryParse(Path.GetFileName(x), out var v) ? v : new Version())
                .ToList();

            // Index 0 is treated as the running version, so a rollback needs at least two folders.
            if (versions.Count < 2)
            {
                Console.WriteLine("Rollback için eski versiyon yok");
                return;
            }

            // Folder names that fail Version.TryParse sort as 0.0, so they end up last.
            var previous = versions[1];

            var exe = Directory.GetFiles(previous, "*.exe").FirstOrDefault();

            if (exe == null)
            {
                Console.WriteLine("Exe bulunamadı");
                return;
            }

            Console.WriteLine("Rollback → " + exe);

            Process.Start(new ProcessStartInfo
            {
                FileName = exe,
                UseShellExecute = true
            });

            // Exit is reached only if Process.Start returns. If it throws, the catch logs the
            // error and this process keeps running.
            Environment.Exit(0);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Rollback hata: {ex}");
        }
    }
}
