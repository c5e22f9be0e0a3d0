using System.Threading.Tasks;

namespace EvvaTix.SaaS.Backup.Agent.UI.Services;

// The update flow is not written yet: these give the window and the About page what they call, and
// report no update until it is.

public class UpdateService
{
    /// <summary>True when a newer version is available.</summary>
    public Task<bool> CheckAsync() => Task.FromResult(false);

    /// <summary>True when the new version was downloaded and applied.</summary>
    public Task<bool> DownloadAndApplyAsync() => Task.FromResult(false);
}

public class UpdateOrchestrator
{
    public Task ExecuteUpdateAsync() => Task.CompletedTask;
}

public class UpdateSuccessService
{
    /// <summary>Records that this version started and opened its main window.</summary>
    public void MarkSuccess() { }
}
