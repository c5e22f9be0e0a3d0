using System.Diagnostics;
using Xunit;

namespace EvvaTix.SaaS.Backup.Tests.Updater;

public class UpdaterTests
{
    [Fact]
    public void Updater_stops_the_running_UI_copies_top_level_files_over_the_target_and_skips_subfolders()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        string source = Path.Combine(root, "new"), target = Path.Combine(root, "app");
        Directory.CreateDirectory(Path.Combine(source, "sub"));
        Directory.CreateDirectory(target);
        File.WriteAllText(Path.Combine(source, "a.dll"), "v2");
        File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "x");
        File.WriteAllText(Path.Combine(target, "a.dll"), "v1");
        // A running UI in the target, holding as much memory as a real one, so it takes a while to end
        // once killed; the updater stops it before it copies the package's UI over it.
        string ui = Path.Combine(target, "EvvaTix.SaaS.Backup.Agent.UI");
        File.Copy("/usr/bin/python3", ui);
        File.Copy("/bin/true", Path.Combine(source, "EvvaTix.SaaS.Backup.Agent.UI"));
        using var running = Process.Start(ui, new[] { "-c", "import time; b = bytearray(1 << 30); time.sleep(60)" });

        var psi = new ProcessStartInfo("dotnet") { RedirectStandardError = true };
        foreach (var a in new[] { Path.Combine(AppContext.BaseDirectory, "EvvaTix.SaaS.Backup.Agent.Updater.dll"), "update", source, target })
            psi.ArgumentList.Add(a);
        using var p = Process.Start(psi)!;
        p.StandardError.ReadToEnd();
        p.WaitForExit();

        Assert.True(running.HasExited);
        Assert.Equal(File.ReadAllBytes("/bin/true"), File.ReadAllBytes(ui));
        Assert.Equal("v2", File.ReadAllText(Path.Combine(target, "a.dll")));
        Assert.False(Directory.Exists(Path.Combine(target, "sub")));
        Directory.Delete(root, true);
    }
}
