using System;
using System.IO;

namespace EvvaTix.SaaS.Backup.Agent.UI.Services;

/// <summary>
/// Tells a successful start of a version the updater installed from a failed one: the version is
/// pending from the download until a start opens the main window.
/// </summary>
public class UpdateSuccessService
{
    private static string PendingPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ChronoBackup", "update_pending.txt");

    public void MarkPending(string version) => File.WriteAllText(PendingPath, version);

    /// <summary>Records that this version started and opened its main window.</summary>
    public void MarkSuccess()
    {
        if (!File.Exists(PendingPath)) return;
        Console.WriteLine("Güncelleme başarılı: " + File.ReadAllText(PendingPath));
        File.Delete(PendingPath);
    }

    /// <summary>
    /// A start that failed before the main window opened. When it was a pending version, the failure
    /// counts against it (the third blocks it) and the previous package is started.
    /// </summary>
    public void MarkFailure()
    {
        if (!File.Exists(PendingPath)) return;
        new UpdateBlacklistService().RegisterFailure(File.ReadAllText(PendingPath));
        new RollbackService().Rollback();
    }
}
