/*
 * Contract that builds a settings object and names the type it produces.
 */
namespace EvvaTix.SaaS.Notification.Engine.Abstractions
{
    public interface ISettingsMapper
    {
        Type TargetType { get; }

        object Map();
    }
}
