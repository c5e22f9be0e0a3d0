/*
 * Flags a path whose final extension is one of a fixed set of six, comparing after lowercasing so
 * letter case doesn't matter.
 */
namespace EvvaTix.SaaS.Backup.Agent.Core.Security;

public class ExtensionAnalyzer
{
    private static readonly HashSet<string>
        SuspiciousExtensions =
            new()
            {
                ".locked",
                ".crypt",
                ".encrypted",
                ".lockbit",
                ".conti",
                ".akira"
            };

    public bool IsSuspicious(
        string filePath)
    {
        var ext =
            Path.GetExtension(filePath)
                .ToLowerInvariant();

        return SuspiciousExtensions
            .Contains(ext);
    }
}
