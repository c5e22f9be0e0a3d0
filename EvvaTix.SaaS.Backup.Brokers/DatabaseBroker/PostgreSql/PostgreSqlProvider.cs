/*
 * Lists a PostgreSQL server's databases, tests connectivity, runs single statements and dumps
 * selected databases with the external pg_dump tool. The constructor validates the job and builds
 * one Npgsql connection string aimed at the configured maintenance database, which each query
 * method reuses with its own connection. Backups open no connection. For each database they build
 * a pg_dump command line, pass the password through PGPASSWORD, run it through the process runner
 * and collect the output paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using EvvaTix.SaaS.Backup.Shared.Abstractions;
using EvvaTix.SaaS.Backup.Shared.Dtos;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using Npgsql;

namespace EvvaTix.SaaS.Backup.Brokers.DatabaseBroker.PostgreSql;


    public class PostgreSqlProvider :IDatabaseDiscoveryProvider,IBackupSource
    {
        private readonly DatabaseJob _job;
        private readonly string _connectionString;
        private readonly IExternalToolResolver _toolResolver;
        private readonly IProcessRunner _processRunner;

        public PostgreSqlProvider(DatabaseJob job, IExternalToolResolver toolResolver, IProcessRunner processRunner)
        {
            _job = job ?? throw new ArgumentNullException(nameof(job));
            _toolResolver = toolResolver ?? throw new ArgumentNullException(nameof(toolResolver));
            _processRunner = processRunner ?? throw new ArgumentNullException(nameof(processRunner));

            _connectionString = BuildConnectionString();
        }
        public DatabaseType Type => DatabaseType.PostgreSql;

        private string BuildConnectionString()
        {
            if (string.IsNullOrWhiteSpace(_job.ServerAddress))
                throw new InvalidOperationException("ServerAddress boş olamaz.");

            if (string.IsNullOrWhiteSpace(_job.Username))
                throw new InvalidOperationException("Username boş olamaz.");

            if (string.IsNullOrWhiteSpace(_job.Password))
                throw new InvalidOperationException("Password boş olamaz.");

            // A maintenance database is required as well, because a PostgreSQL connection must
            // name a database to log into.
            if (string.IsNullOrWhiteSpace(_job.MaintenanceDb))
                throw new InvalidOperationException("MaintenanceDb boş olamaz.");

            var builder = new NpgsqlConnectionStringBuilder
            {
                Host = _job.ServerAddress,
                Port = _job.Port,
                Username = _job.Username,
                Password = _job.Password,
                Database = _job.MaintenanceDb,
                TrustServerCertificate = true
            };

            return builder.ConnectionString;
        }

        public async Task<List<DatabaseSelectionItem>> GetDatabasesAsync()
        {
            var result = new List<DatabaseSelectionItem>();

            await using var connection = new NpgsqlConnection(_connectionString);
            await connection.OpenAsync();

            // Template databases such as template0 and template1 are left out through
            // datistemplate.
            const string query = @"
            SELECT datname 
            FROM pg_database 
            WHERE datistemplate = false
            ORDER BY datname;";

            await using var command = new NpgsqlCommand(query, connection);
            await using var reader = await command.ExecuteReaderAsync();

            while (await reader.ReadAsync())
            {
                var name = reader.GetString(0);

                // Only a name exactly equal to postgres counts as a system database; no size is
                // read.
                result.Add(new DatabaseSelectionItem
                {
                    Name = name,
                    Size = "-",
                    IsSystemDb = name == "postgres",
                    IsSelected = false
                });
            }

            return result;
        }

        /// <summary>
        /// Connection errors return a false result with the exception message instead of throwing.
        /// </summary>
        public async Task<TaskResult> TestConnectionAsync()
        {
            try
            {
                await using var connection = new NpgsqlConnection(_connectionString);
                await connection.OpenAsync();

                return new TaskResult(true, "PostgreSQL bağlantısı başarılı.");
            }
            catch (Exception ex)
            {
                return new TaskResult(false, ex.Message);
            }
        }

        /// <summary>
        /// Returns true once the statement completes; errors propagate as exceptions.
        /// </summary>
        public async Task<bool> ExecuteNonQueryAsync(string sql)
        {
            await using var connection = new NpgsqlConnection(_connectionString);
            await connection.OpenAsync();

            await using var command = new NpgsqlCommand(sql, connection);
            await command.ExecuteNonQueryAsync();

            return true;
        }


    public async Task<List<string>> CreateBackupAsync(BackupJobContext context)
    {
        ValidateContext(context);

        var resultFiles = new List<string>();

        string toolPath = _toolResolver.Resolve("pg_dump");

        foreach (var database in context.DatabaseNames)
        {
            // The UTC timestamp is taken for each database, so database shop is written to
            // shop_yyyyMMdd_HHmmss.bak in the working directory.
            string timestamp = DateTime.UtcNow.ToString("yyyyMMdd_HHmmss");

            string fileName = $"{database}_{timestamp}.bak";
            string backupPath = Path.Combine(context.WorkingDirectory, fileName);

            // -F c writes pg_dump's custom archive format, which pg_restore reads, and -b includes
            // large objects. The database name comes last as the positional argument, and because
            // every value is quoted, a name with spaces stays one argument.
            string arguments =
                $"-h {QuoteArgument(_job.ServerAddress)} " +
                $"-p {_job.Port} " +
                $"-U {QuoteArgument(_job.Username)} " +
                $"-F c " +
                $"-b " +
                $"-f {QuoteArgument(backupPath)} {QuoteArgument(database)}";

            // pg_dump reads PGPASSWORD from its environment; this sets it for the whole current
            // process, and a child process started from it can inherit it.
            Environment.SetEnvironmentVariable("PGPASSWORD", _job.Password);

            try
            {
                // Each dump gets a 30 minute limit and the job's cancellation token.
                await _processRunner.RunAsync(
                    toolPath,
                    arguments,
                    TimeSpan.FromMinutes(30),
                    context.CancellationToken);
            }
            catch (Exception ex)
            {
                // Failures, cancellation included, become a plain Exception with the original
                // inside, and the loop stops without returning the files already written.
                throw new Exception($"PostgreSQL backup başarısız: {ex.Message}", ex);
            }

            resultFiles.Add(backupPath);
        }

        return resultFiles;
    }

    /// <summary>
    /// Double-quotes a value using the usual backslash rules. A quote and the backslashes before it
    /// are escaped, so say "hi" becomes "say \"hi\"", and trailing backslashes are doubled to keep
    /// the closing quote intact.
    /// </summary>
    private static string QuoteArgument(string value)
    {
        string escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
        escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
        return "\"" + escaped + "\"";
    }

    /// <summary>
    /// Rejects a null context, any strategy other than Full, a missing or empty database list and a
    /// blank working directory before pg_dump is resolved.
    /// </summary>
    private static void ValidateContext(BackupJobContext context)
    {
        if (context == null)
            throw new ArgumentNullException(nameof(context));

        if (context.Strategy != BackupStrategy.Full)
            throw new NotSupportedException(
                "Bu provider yalnızca Full backup destekler.");

        if (context.DatabaseNames == null || !context.DatabaseNames.Any())
            throw new InvalidOperationException(
                "Yedeklenecek veritabanı seçilmedi.");

        if (string.IsNullOrWhiteSpace(context.WorkingDirectory))
            throw new InvalidOperationException(
                "WorkingDirectory boş olamaz.");
    }


}
