/*
 * Lists a MySQL server's schemas with their sizes, tests connectivity, runs single statements and
 * dumps selected databases to files through the external mysqldump tool. The constructor validates
 * the job and builds one connection string, which each query method reuses with its own
 * short-lived connection. Backups open no connection here. For each database they build a
 * mysqldump command line from the same job settings, run it through the process runner and return
 * the written file paths in order.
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
using MySqlConnector;

namespace EvvaTix.SaaS.Backup.Brokers.DatabaseBroker.Mysql;

public class MySqlProvider:IDatabaseDiscoveryProvider,IBackupSource
    {
        private readonly DatabaseJob _job;
        private readonly string _connectionString;
        private readonly IExternalToolResolver _toolResolver;
        private readonly IProcessRunner _processRunner;
        public DatabaseType Type => DatabaseType.MySql;

        public MySqlProvider(DatabaseJob job, IExternalToolResolver toolResolver, IProcessRunner processRunner)
        {
            _job = job ?? throw new ArgumentNullException(nameof(job));
            _toolResolver = toolResolver ?? throw new ArgumentNullException(nameof(toolResolver));
            _processRunner = processRunner ?? throw new ArgumentNullException(nameof(processRunner));

            _connectionString = BuildConnectionString();
        }

    private string BuildConnectionString()
        {
            if (string.IsNullOrWhiteSpace(_job.ServerAddress))
                throw new InvalidOperationException("ServerAddress boş olamaz.");

            if (string.IsNullOrWhiteSpace(_job.Username))
                throw new InvalidOperationException("Username boş olamaz.");

            if (string.IsNullOrWhiteSpace(_job.Password))
                throw new InvalidOperationException("Password boş olamaz.");

            // Connecting to information_schema needs no user database, and SSL is either required
            // or switched off, with no setting in between.
            var builder = new MySqlConnectionStringBuilder
            {
                Server = _job.ServerAddress,
                Port = (uint)_job.Port,
                UserID = _job.Username,
                Password = _job.Password,
                SslMode = _job.UseSsl
                    ? MySqlSslMode.Required
                    : MySqlSslMode.None,
                Database = "information_schema"
            };

            return builder.ConnectionString;
        }

    public async Task<List<DatabaseSelectionItem>> GetDatabasesAsync()
    {
        var databases = new List<DatabaseSelectionItem>();

        await using var connection = new MySqlConnection(_connectionString);
        await connection.OpenAsync();

        // The LEFT JOIN keeps schemas that have no tables; their summed size is NULL, which sorts
        // last in this descending order. Data plus index bytes become megabytes rounded to two
        // places, so 5,242,880 bytes gives 5.00.
        const string query = @"
            SELECT 
                schema_name, 
                ROUND(SUM(data_length + index_length) / 1024 / 1024, 2) AS SizeMB
            FROM information_schema.schemata s
            LEFT JOIN information_schema.tables t 
                ON s.schema_name = t.table_schema
            GROUP BY schema_name
            ORDER BY SizeMB DESC";

        await using var command = new MySqlCommand(query, connection);
        await using var reader = await command.ExecuteReaderAsync();

        while (await reader.ReadAsync())
        {
            var name = reader.GetString(0);
            // An empty schema's NULL size is shown as "0.00 MB"; the N2 format uses the current
            // culture's separators.
            var sizeMb = reader.IsDBNull(1) ? 0 : reader.GetDouble(1);

            // Lower-casing the name makes the system-schema check case-insensitive.
            databases.Add(new DatabaseSelectionItem
            {
                Name = name,
                Size = $"{sizeMb:N2} MB",
                IsSystemDb = new[]
                {
                    "information_schema",
                    "mysql",
                    "performance_schema",
                    "sys"
                }.Contains(name.ToLower()),
                IsSelected = false
            });
        }

        return databases;
    }

        /// <summary>
        /// Failures such as a wrong password or an unreachable host come back as a false result
        /// carrying the exception message instead of being thrown.
        /// </summary>
        public async Task<TaskResult> TestConnectionAsync()
        {
            try
            {
                await using var connection = new MySqlConnection(_connectionString);
                await connection.OpenAsync();

                return new TaskResult(true,
                    $"MySQL bağlantısı başarılı. Server: {connection.ServerVersion}");
            }
            catch (Exception ex)
            {
                return new TaskResult(false, ex.Message);
            }
        }

        /// <summary>
        /// Returns true once the statement completes; errors are thrown, never returned as false.
        /// </summary>
        public async Task<bool> ExecuteNonQueryAsync(string sql)
        {
            await using var connection = new MySqlConnection(_connectionString);
            await connection.OpenAsync();

            await using var command = new MySqlCommand(sql, connection);
            await command.ExecuteNonQueryAsync();

            return true;
        }

    public async Task<List<string>> CreateBackupAsync(BackupJobContext context)
    {
        ValidateContext(context);

        var resultFiles = new List<string>();

        string toolPath = _toolResolver.Resolve("mysqldump");

        foreach (var database in context.DatabaseNames)
        {
            // The UTC timestamp is taken for each database, so database shop is written as
            // shop_yyyyMMdd_HHmmss.sql in the working directory.
            string timestamp = DateTime.UtcNow.ToString("yyyyMMdd_HHmmss");

            string fileName = $"{database}_{timestamp}.sql";
            string backupPath = Path.Combine(context.WorkingDirectory, fileName);

            // The password stays out of the arguments, and --databases adds the statements that
            // create and select the database to the dump.
            string arguments =
                $"-h {QuoteArgument(_job.ServerAddress)} " +
                $"-P {_job.Port} " +
                $"-u {QuoteArgument(_job.Username)} " +
                $"--databases {QuoteArgument(database)} " +
                $"--result-file={QuoteArgument(backupPath)}";

            // mysqldump reads MYSQL_PWD from its environment; this sets it for the whole current
            // process, and a child process started from it can inherit it.
            Environment.SetEnvironmentVariable("MYSQL_PWD", _job.Password);

            try
            {
                await _processRunner.RunAsync(
                    toolPath,
                    arguments,
                    TimeSpan.FromMinutes(30),
                    context.CancellationToken);
            }
            catch (Exception ex)
            {
                // Any failure, cancellation included, is rewrapped as a plain Exception with the
                // original kept as the inner exception. The loop stops there, so files already
                // dumped are not returned.
                throw new Exception($"MySQL backup başarısız: {ex.Message}", ex);
            }

            resultFiles.Add(backupPath);
        }

        return resultFiles;
    }

    /// <summary>
    /// Wraps a value in double quotes using the usual backslash rules. Backslashes before a quote
    /// are doubled and the quote is escaped, so a\"b becomes "a\\\"b". Trailing backslashes are
    /// doubled so that C:\tmp\ becomes "C:\tmp\\" and the closing quote stays intact. Null becomes
    /// an empty quoted string.
    /// </summary>
    private static string QuoteArgument(string value)
    {
        string escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
        escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
        return "\"" + escaped + "\"";
    }

    /// <summary>
    /// Rejects a null context, any strategy other than Full, a null or empty database list and a
    /// blank working directory before any tool is resolved.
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
