/*
 * An exception that carries a string Code next to its message, so callers can tell failures apart.
 */
namespace EvvaTix.SaaS.Backup.Agent.Core.Security;

public class SecurityException : Exception
{
    public string Code { get; }

    public SecurityException(
        string code,
        string message)
        : base(message)
    {
        Code = code;
    }
}
