/*
 * Declares resolving a tool name to a string, with an optional override path.
 */
namespace EvvaTix.SaaS.Backup.Agent.Core.Abstractions;

public interface IExternalToolResolver
{
    string Resolve(string toolName, string? overridePath = null);
}
