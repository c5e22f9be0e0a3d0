/*
 * Connects to a SQL Server instance described by a DatabaseJob to list its databases with
 * data-file sizes, test connectivity, run statements and write native backup files. The
 * constructor builds one connection string against master from the job, and each public method
 * opens its own connection from it. CreateBackupAsync validates the context first, then issues one
 * BACKUP statement per database over a single connection and returns the file paths in the order
 * written. Errors propagate to the caller, except in TestConnectionAsync, which turns them into a
 * failed TaskResult.
 */
using Microsoft.Data.SqlClient;
using System.Data;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Shared.Models;
using EvvaTix.SaaS.Backup.Shared.Dtos; // TaskResult için eklendi
using EvvaTix.SaaS.Backup.Shared.Abstractions; // Interface için eklendi
using SharedDatabaseType = EvvaTix.SaaS.Backup.Shared.Enums.DatabaseType;
using BackupStrategy = EvvaTix.SaaS.Backup.Shared.Enums.BackupStrategy;

namespace EvvaTix.SaaS.Backup.Brokers.DatabaseBroker.Mssql;

public class MssqlProvider : IDatabaseDiscoveryProvider, IBackupSource
{
    /// <summary>
    /// Built once in the constructor, so later changes to the job's fields are not picked up.
    /// </summary>
    private readonly string _connectionString;
    private readonly DatabaseJob _job;

    public SharedDatabaseType Type => SharedDatabaseType.SqlServer;

    public MssqlProvider(DatabaseJob job)
    {
        _job = job;
        // _job must be assigned before this call because BuildConnectionString reads it.
        _connectionString = BuildConnectionString();
    }

    private string BuildConnectionString()
    {
        // Example: address db01, instance SQLEXPRESS and port 1433 give db01\SQLEXPRESS,1433, and
        // with no instance the result is db01,1433; the port is appended in both cases.
        string server = string.IsNullOrWhiteSpace(_job.InstanceName)
            ? $"{_job.ServerAddress},{_job.Port}"
            : $"{_job.ServerAddress}\\{_job.InstanceName},{_job.Port}";

        // With Windows authentication the process identity is used, and Username and Password are
        // not included.
        if (_job.UseWindowsAuth)
        {
            return $"Server={server};Database=master;Trusted_Connection=True;TrustServerCertificate=True;";
        }

        return $"Server={server};Database=master;User Id={_job.Username};Password={_job.Password};TrustServerCertificate=True;";
    }

    public async Task<List<DatabaseSelectionItem>> GetDatabasesAsync()
    {
        var databases = new List<DatabaseSelectionItem>();

        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();

        // Only file type 0 rows (data files) are summed, so log files are left out; size counts 8
        // KB pages, so 12800 pages become 12800*8/1024 = 100.00 MB.
        var query = @"
            SELECT d.name, 
                   CAST(SUM(f.size) * 8 / 1024.0 AS DECIMAL(18,2)) AS SizeMB
            FROM sys.databases d
            JOIN sys.master_files f ON d.database_id = f.database_id
            WHERE f.type = 0 
            GROUP BY d.name
            ORDER BY d.name";

        using var command = new SqlCommand(query, connection);
        using var reader = await command.ExecuteReaderAsync();

        while (await reader.ReadAsync())
        {
            var name = reader.GetString(0);
            var size = reader.GetDecimal(1);

            // System databases are flagged by a lower-cased name match, and every item starts
            // unselected.
            databases.Add(new DatabaseSelectionItem
            {
                Name = name,
                Size = $"{size} MB",
                IsSystemDb = new[] { "master", "model", "msdb", "tempdb" }.Contains(name.ToLower()),
                IsSelected = false
            });
        }

        return databases;
    }

    public async Task<TaskResult> TestConnectionAsync()
    {
        try
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();

            using var cmd = new SqlCommand("SELECT @@VERSION", connection);
            // The @@VERSION text is checked for "Linux"; anything else is reported as Windows.
            var version = (string)await cmd.ExecuteScalarAsync();
            return new TaskResult(true, "Bağlantı başarılı. OS: " + (version.Contains("Linux") ? "Linux" : "Windows"));
        }
        catch (Exception ex)
        {
            // Any exception, including a failed open, becomes a failed result carrying its
            // message.
            return new TaskResult(false, ex.Message);
        }
    }

    public async Task<bool> ExecuteNonQueryAsync(string sql)
    {
        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();

        using var command = new SqlCommand(sql, connection);
        await command.ExecuteNonQueryAsync();
        // Returns true once the statement completes; errors surface as exceptions rather than
        // false.
        return true;
    }

    public async Task<List<string>> CreateBackupAsync(BackupJobContext context)
    {
        // Runs before any connection is opened, so a bad context never reaches the server.
        ValidateContext(context);

        var resultFiles = new List<string>();

        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();

        foreach (var dbName in context.DatabaseNames)
        {
            // Log backups get a .trn extension, full and differential backups get .bak.
            string extension = context.Strategy == BackupStrategy.Log ? "trn" : "bak";

            // Local time to the second; the same database name repeated within one second yields
            // the same path, and INIT overwrites that file.
            string fileName = $"{dbName}_{DateTime.Now:yyyyMMdd_HHmmss}.{extension}";
            string backupPath = Path.Combine(context.WorkingDirectory, fileName);

            string sql = context.Strategy switch
            {
                BackupStrategy.Full =>
                    "BACKUP DATABASE @dbName TO DISK = @backupPath WITH FORMAT, INIT, STATS = 5",

                BackupStrategy.Differential =>
                    "BACKUP DATABASE @dbName TO DISK = @backupPath WITH DIFFERENTIAL, INIT, STATS = 5",

                BackupStrategy.Log =>
                    "BACKUP LOG @dbName TO DISK = @backupPath WITH INIT, STATS = 5",

                _ => throw new NotSupportedException("Desteklenmeyen backup strategy.")
            };

            using var command = new SqlCommand(sql, connection);
            // Zero removes the command timeout so long backups are not cut off.
            command.CommandTimeout = 0;
            command.Parameters.AddWithValue("@dbName", dbName);
            command.Parameters.AddWithValue("@backupPath", backupPath);

            // A failure throws here and skips the remaining databases.
            await command.ExecuteNonQueryAsync();

            resultFiles.Add(backupPath);
        }

        return resultFiles;
    }

    private static void ValidateContext(BackupJobContext context)
    {
        if (context == null)
            throw new ArgumentNullException(nameof(context));

        // A null or empty list is rejected before any work starts.
        if (context.DatabaseNames == null || !context.DatabaseNames.Any())
            throw new InvalidOperationException("Yedeklenecek veritabanı seçilmedi.");

        if (string.IsNullOrWhiteSpace(context.WorkingDirectory))
            throw new InvalidOperationException("WorkingDirectory boş olamaz.");
    }
}
