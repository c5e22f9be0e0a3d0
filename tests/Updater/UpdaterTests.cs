using System.Diagnostics;
using Xunit;

namespace EvvaTix.SaaS.Backup.Tests.Updater;

public class UpdaterTests
{
    [Fact]
    public void Updater_copies_top_level_files_over_the_target_and_skips_subfolders()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        string source = Path.Combine(root, "new"), target = Path.Combine(root, "app");
        Directory.CreateDirectory(Path.Combine(source, "sub"));
        Directory.CreateDirectory(target);
        File.WriteAllText(Path.Combine(source, "a.dll"), "v2");
        File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "x");
        File.WriteAllText(Path.Combine(target, "a.dll"), "v1");

        // The updater then fails to start the UI, which is not in the target; only the copy is checked.
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardError = true };
        foreach (var a in new[] { Path.Combine(AppContext.BaseDirectory, "EvvaTix.SaaS.Backup.Agent.Updater.dll"), "update", source, target })
            psi.ArgumentList.Add(a);
        using var p = Process.Start(psi)!;
        p.StandardError.ReadToEnd();
        p.WaitForExit();

        Assert.Equal("v2", File.ReadAllText(Path.Combine(target, "a.dll")));
        Assert.False(Directory.Exists(Path.Combine(target, "sub")));
        Directory.Delete(root, true);
    }
}
