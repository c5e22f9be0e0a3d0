/*
 * Deletes the agent token file under the user's application data folder; any error from the delete
 * is swallowed, so the task completes even when the file stays.
 */
namespace EvvaTix.SaaS.Backup.Agent.Core.Security;

public class AgentCredentialStore
{
    private readonly string _tokenPath =
        Path.Combine(
            Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData),
            "ChronoBackup",
            "agent.token");

    public async Task DeleteCredentialsAsync()
    {
        try
        {
            if (File.Exists(_tokenPath))
                File.Delete(_tokenPath);
        }
        catch
        {
        }

        await Task.CompletedTask;
    }
}
