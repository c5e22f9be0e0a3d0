using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Shared.Abstractions;

/// <summary>A job the scheduler can plan: its id and its daily start time.</summary>
public interface ISchedulableJob
{
    Guid Id { get; }
    TimeSpan StartTime { get; }
}

/// <summary>Lists the databases of one server.</summary>
public interface IDatabaseDiscoveryProvider
{
    Task<List<DatabaseSelectionItem>> GetDatabasesAsync();
}
