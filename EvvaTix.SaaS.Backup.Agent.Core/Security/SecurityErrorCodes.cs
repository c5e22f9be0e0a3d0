namespace EvvaTix.SaaS.Backup.Agent.Core.Security;

/// <summary>
/// Stable, human-readable error codes returned when a
/// security-related check fails.
/// </summary>
public static class SecurityErrorCodes
{
    /// <summary>Agent is revoked.</summary>
    public const string AgentRevoked = "SEC-AGENT_REVOKED";

    /// <summary>Agent is not authorized.</summary>
    public const string AgentUnauthorized = "SEC-AGENT-UNAUTHOR\u0130ZIED";

    /// <summary>Agent token is invalid or expired.</summary>
    public const string TokenInvalid = "SEC-TOKEN_INVALID";

    /// <summary>Ransomware activity was detected.</summary>
    public const string RansomwareDetected = "SEC-RANSOMWARE-DETECTED";

    /// <summary>File entropy exceeded the threshold.</summary>
    public const string SuspiciousEntropy = "SEC-ENTROPY-HIGH";

    /// <summary>Too many file changes in a short window.</summary>
    public const string MassFileChange = "SEC-MASS-CHANGE";

    /// <summary>Extension matched the ransomware watchlist.</summary>
    public const string SuspiciousExtension = "SEC-EXTENSION";

    /// <summary>Agent must be upgraded.</summary>
    public const string AgentUpgradeRequired = "SEC-AGENT-UPGARDE-REQUIRED";

    /// <summary>
    /// These codes are public constants, so the compiler copies each value into any assembly that
    /// uses it. Change a string here only together with every consumer that compares or stores it.
    /// </summary>
    public const string OperationCancelled = "SEC-OPERATION-CANCELLED";
}
