/*
 * Contract for publishing backup results, threat results and leveled text messages, with a flag
 * exposing current connection state.
 */
using EvvaTix.SaaS.Backup.Shared.Dtos;

namespace EvvaTix.SaaS.Backup.Agent.Core.Abstractions;

public interface INotificationPublisher
{
    System.Threading.Tasks.Task<bool> PublishResultAsync(BackupResultDto result);
    System.Threading.Tasks.Task<bool> PublishThreatAsync(ThreatResultDto threat);
    System.Threading.Tasks.Task PublishMessageAsync(string message, string level = "Info");

    bool IsConnected { get; }
}
