using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using EvvaTix.SaaS.Backup.Agent.Core.Services;

namespace EvvaTix.SaaS.Backup.Agent.UI.Services;

/// <summary>
/// Asks the update address that registration stored for the newest version ({url}/latest, plain
/// text) and installs its package ({url}/{version}, a zip) with the updater the package holds.
/// </summary>
public class UpdateService
{
    private readonly DatabaseService _databaseService;
    private readonly UpdateSuccessService _successService;
    private readonly UpdateBlacklistService _blacklist = new();
    private readonly HttpClient _http = new();

    // The version the last check found to install; null when it found none.
    private string? _newVersion;

    public UpdateService(DatabaseService databaseService, UpdateSuccessService successService)
    {
        _databaseService = databaseService;
        _successService = successService;
    }

    private string? UpdateUrl => _databaseService.GetSettings().ApplicationUpdateUrl?.TrimEnd('/');

    /// <summary>True when the newest version is newer than the running one and not blocked.</summary>
    public async Task<bool> CheckAsync()
    {
        _newVersion = null;
        // A device that has not registered has no update address yet.
        if (string.IsNullOrEmpty(UpdateUrl)) return false;

        var latest = (await _http.GetStringAsync(UpdateUrl + "/latest")).Trim();
        if (Version.Parse(latest) <= typeof(UpdateService).Assembly.GetName().Version || _blacklist.Contains(latest))
            return false;

        _newVersion = latest;
        return true;
    }

    /// <summary>
    /// Unpacks the version the check found into its packages folder (where RollbackService looks for
    /// earlier versions), starts the updater it holds with that folder and the program's folder and ends the
    /// UI, so the updater can replace its files and start the new one. False when there is nothing
    /// to install.
    /// </summary>
    public async Task<bool> DownloadAndApplyAsync()
    {
        if (_newVersion == null) return false;

        var package = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "ChronoBackup", "packages", _newVersion);
        await using (var zip = await _http.GetStreamAsync($"{UpdateUrl}/{_newVersion}"))
            ZipFile.ExtractToDirectory(zip, package, true);
        _successService.MarkPending(_newVersion);

        // The package's own updater, so that none of the files it overwrites is running.
        var updater = new ProcessStartInfo(Path.Combine(package,
            OperatingSystem.IsWindows() ? "EvvaTix.SaaS.Backup.Agent.Updater.exe" : "EvvaTix.SaaS.Backup.Agent.Updater"));
        if (!OperatingSystem.IsWindows())
            File.SetUnixFileMode(updater.FileName, File.GetUnixFileMode(updater.FileName) | UnixFileMode.UserExecute);
        foreach (var arg in new[] { "update", package, AppContext.BaseDirectory })
            updater.ArgumentList.Add(arg);
        Process.Start(updater);

        // Shutdown, as the window's own exit does; the updater stops whatever is still running.
        (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown();
        return true;
    }
}
