namespace EvvaTix.SaaS.Backup.Agent.Core.Security;

/// <summary>
/// The platform's answer about this device: revoked or authorized, an optional security message,
/// and whether an upgrade is forced.
/// </summary>
public class AgentStatusResponse
{
    public bool IsRevoked { get; set; }
    public string? Reason { get; set; }
    public bool IsAuthorized { get; set; }
    public string? SecurityMessage { get; set; }
    public bool ForceUpgrade { get; set; }
}
