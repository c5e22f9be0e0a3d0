using EvvaTix.SaaS.Backup.Shared.Dtos;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Shared.Abstractions;

/// <summary>A job the scheduler can plan: its id and its daily start time.</summary>
public interface ISchedulableJob
{
    Guid Id { get; }
    TimeSpan StartTime { get; }
}

/// <summary>Lists the databases of one server and runs statements on it.</summary>
public interface IDatabaseDiscoveryProvider
{
    DatabaseType Type { get; }
    Task<List<DatabaseSelectionItem>> GetDatabasesAsync();
    Task<TaskResult> TestConnectionAsync();
    Task<bool> ExecuteNonQueryAsync(string sql);
}
