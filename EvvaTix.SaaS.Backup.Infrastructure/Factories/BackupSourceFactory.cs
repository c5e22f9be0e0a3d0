/*
 * Turns a DatabaseJob into the IBackupSource that matches its DatabaseType, with one provider per
 * supported engine. The tool resolver and process runner injected once are shared by every
 * provider built here except the SQL Server one, which receives only the job. A DatabaseType with
 * no matching arm ends in NotSupportedException.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Brokers.DatabaseBroker.Db2;
using EvvaTix.SaaS.Backup.Brokers.DatabaseBroker.Firebird;
using EvvaTix.SaaS.Backup.Brokers.DatabaseBroker.Mssql;
using EvvaTix.SaaS.Backup.Brokers.DatabaseBroker.Mysql;
using EvvaTix.SaaS.Backup.Brokers.DatabaseBroker.Oracle;
using EvvaTix.SaaS.Backup.Brokers.DatabaseBroker.PostgreSql;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;
using System;

namespace EvvaTix.SaaS.Backup.Infrastructure.Factories
{
    public class BackupSourceFactory : IBackupSourceFactory
    {
        private readonly IExternalToolResolver _toolResolver;
        private readonly IProcessRunner _processRunner;

        public BackupSourceFactory(
            IExternalToolResolver toolResolver,
            IProcessRunner processRunner)
        {
            // Both dependencies are checked here, so a null one fails when the factory is
            // constructed and cannot reach a provider.
            _toolResolver = toolResolver
                ?? throw new ArgumentNullException(nameof(toolResolver));

            _processRunner = processRunner
                ?? throw new ArgumentNullException(nameof(processRunner));
        }

        public IBackupSource Create(DatabaseJob job)
        {
            if (job == null)
                throw new ArgumentNullException(nameof(job));

            // This switch is where the enum is mapped to providers. A DatabaseType value with no
            // arm here falls to the discard arm and throws, with the value included in the
            // message.
            return job.DatabaseType switch
            {
                DatabaseType.SqlServer =>
                    new MssqlProvider(job),

                DatabaseType.PostgreSql =>
                    new PostgreSqlProvider(job, _toolResolver, _processRunner),

                DatabaseType.MySql =>
                    new MySqlProvider(job, _toolResolver, _processRunner),

                DatabaseType.Oracle =>
                    new OracleProvider(job, _toolResolver, _processRunner),

                DatabaseType.Db2 =>
                    new Db2Provider(job, _toolResolver, _processRunner),

                DatabaseType.Firebird =>
                    new FirebirdProvider(job, _toolResolver, _processRunner),

                _ =>
                    throw new NotSupportedException(
                        $"Desteklenmeyen DatabaseType: {job.DatabaseType}")
            };
        }
    }
}
