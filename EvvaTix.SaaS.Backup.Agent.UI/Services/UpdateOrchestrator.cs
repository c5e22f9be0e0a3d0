using System.Threading.Tasks;

namespace EvvaTix.SaaS.Backup.Agent.UI.Services;

/// <summary>The update the main window starts once the user agrees: the update service's download and apply.</summary>
public class UpdateOrchestrator
{
    private readonly UpdateService _updateService;

    public UpdateOrchestrator(UpdateService updateService)
    {
        _updateService = updateService;
    }

    public Task ExecuteUpdateAsync() => _updateService.DownloadAndApplyAsync();
}
