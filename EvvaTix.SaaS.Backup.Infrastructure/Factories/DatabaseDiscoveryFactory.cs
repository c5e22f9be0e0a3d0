/*
 * Chooses and builds a new discovery provider for a job based on its database type. The SQL Server
 * provider gets only the job, while the other five also get the tool resolver and process runner
 * held by the factory.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Brokers.DatabaseBroker.Db2;
using EvvaTix.SaaS.Backup.Brokers.DatabaseBroker.Firebird;
using EvvaTix.SaaS.Backup.Brokers.DatabaseBroker.Mssql;
using EvvaTix.SaaS.Backup.Brokers.DatabaseBroker.Mysql;
using EvvaTix.SaaS.Backup.Brokers.DatabaseBroker.Oracle;
using EvvaTix.SaaS.Backup.Brokers.DatabaseBroker.PostgreSql;
using EvvaTix.SaaS.Backup.Shared.Abstractions;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Infrastructure.Factories;

public class DatabaseDiscoveryFactory : IDatabaseDiscoveryFactory
{
    private readonly IExternalToolResolver _toolResolver;
    private readonly IProcessRunner _processRunner;

    /// <summary>
    /// Both dependencies are checked here, so a missing one fails when the factory is built rather
    /// than later inside a provider.
    /// </summary>
    public DatabaseDiscoveryFactory(IExternalToolResolver toolResolver, IProcessRunner processRunner)
    {
        _toolResolver = toolResolver ?? throw new ArgumentNullException(nameof(toolResolver));
        _processRunner = processRunner ?? throw new ArgumentNullException(nameof(processRunner));
    }

    public IDatabaseDiscoveryProvider Create(DatabaseType type, DatabaseJob job)
    {
        // The job is checked before the type, so a null job throws ArgumentNullException even when
        // the type is unsupported.
        if (job == null) throw new ArgumentNullException(nameof(job));

        // Any value not listed, such as an undefined number cast to the enum, throws
        // NotSupportedException, and its message includes the value.
        return type switch
        {
            DatabaseType.SqlServer  => new MssqlProvider(job),
            DatabaseType.PostgreSql => new PostgreSqlProvider(job, _toolResolver, _processRunner),
            DatabaseType.MySql      => new MySqlProvider(job, _toolResolver, _processRunner),
            DatabaseType.Oracle     => new OracleProvider(job, _toolResolver, _processRunner),
            DatabaseType.Db2        => new Db2Provider(job, _toolResolver, _processRunner),
            DatabaseType.Firebird   => new FirebirdProvider(job, _toolResolver, _processRunner),
            _ => throw new NotSupportedException($"Desteklenmeyen DatabaseType: {type}")
        };
    }
}
