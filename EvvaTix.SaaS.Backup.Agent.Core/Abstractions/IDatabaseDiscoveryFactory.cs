/*
 * Declares choosing an IDatabaseDiscoveryProvider from a DatabaseType and the job it serves.
 */
using EvvaTix.SaaS.Backup.Shared.Abstractions;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Abstractions;

public interface IDatabaseDiscoveryFactory
{
    IDatabaseDiscoveryProvider Create(DatabaseType type, DatabaseJob job);
}
