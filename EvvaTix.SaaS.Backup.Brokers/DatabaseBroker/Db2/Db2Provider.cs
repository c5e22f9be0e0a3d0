/*
 * Connects to a Db2 server to list databases, test the connection and run SQL, and makes full
 * backups by running the external db2 tool once per selected database. The connection string is
 * checked and built once in the constructor, and each later call opens its own short-lived
 * connection with it. CreateBackupAsync validates the context, then for each name quotes the
 * arguments, runs the tool through the process runner and picks up the resulting image from the
 * working folder.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Shared.Abstractions;
using EvvaTix.SaaS.Backup.Shared.Dtos;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;
using IBM.Data.Db2;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace EvvaTix.SaaS.Backup.Brokers.DatabaseBroker.Db2;

public class Db2Provider : IDatabaseDiscoveryProvider, IBackupSource
{
    public DatabaseType Type => DatabaseType.Db2;

    private readonly DatabaseJob _job;
    private readonly string _connectionString;
    private readonly IExternalToolResolver _toolResolver;
    private readonly IProcessRunner _processRunner;

    public Db2Provider(DatabaseJob job, IExternalToolResolver toolResolver, IProcessRunner processRunner)
    {
        _job = job ?? throw new ArgumentNullException(nameof(job));
        _toolResolver = toolResolver;
        _processRunner = processRunner;
        // Built in the constructor, so a job missing its server, user, password or database name
        // fails here rather than on first use.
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

        if (string.IsNullOrWhiteSpace(_job.Db2Instance))
            throw new InvalidOperationException("Db2Instance (Database adı) boş olamaz.");

        // With port 50000 and database SAMPLE this yields
        // Server=host:50000;Database=SAMPLE;UID=...;PWD=...; with each value inserted as it is.
        return
        $"Server={_job.ServerAddress}:{_job.Port};" +
        $"Database={_job.Db2Instance};" +
        $"UID={_job.Username};" +
        $"PWD={_job.Password};";
    }

    /// <summary>
    /// Reads names from the SYSIBM.SYSDATABASE catalog and maps each row to an unselected item
    /// whose size shows as a dash.
    /// </summary>
    public async Task<List<DatabaseSelectionItem>> GetDatabasesAsync()
    {
        var result = new List<DatabaseSelectionItem>();

        await using var connection = new DB2Connection(_connectionString);
        await connection.OpenAsync();

        var query = @"
            SELECT NAME 
            FROM SYSIBM.SYSDATABASE
            WHERE NAME NOT LIKE 'SYS%'";

        await using var command = new DB2Command(query, connection);
        await using var reader = await command.ExecuteReaderAsync();

        while (await reader.ReadAsync())
        {
            var name = reader.GetString(0);

            result.Add(new DatabaseSelectionItem
            {
                Name = name,
                Size = "-",
                IsSystemDb = name.StartsWith("SYS"),
                IsSelected = false
            });
        }

        return result;
    }

    /// <summary>
    /// Any exception from opening the connection becomes a failed result carrying its message, so
    /// this method reports failure instead of throwing.
    /// </summary>
    public async Task<TaskResult> TestConnectionAsync()
    {
        try
        {
            await using var connection = new DB2Connection(_connectionString);
            await connection.OpenAsync();
            return new TaskResult(true, "DB2 bağlantısı başarılı.");
        }
        catch (Exception ex)
        {
            return new TaskResult(false, ex.Message);
        }
    }

    /// <summary>
    /// Runs the statement on its own connection, returns true once it completes, and lets any error
    /// propagate.
    /// </summary>
    public async Task<bool> ExecuteNonQueryAsync(string sql)
    {
        await using var connection = new DB2Connection(_connectionString);
        await connection.OpenAsync();

        await using var command = new DB2Command(sql, connection);
        await command.ExecuteNonQueryAsync();

        return true;
    }

    /// <summary>
    /// Returns one path per database, in DatabaseNames order; Last throws when the folder holds no
    /// file after a run.
    /// </summary>
    public async Task<List<string>> CreateBackupAsync(BackupJobContext context)
    {
        ValidateContext(context);

        var resultFiles = new List<string>();

        Directory.CreateDirectory(context.WorkingDirectory);

        foreach (var db in context.DatabaseNames)
        {
            // Cancellation is checked between databases, so a request stops the loop before the
            // next tool run starts.
            context.CancellationToken.ThrowIfCancellationRequested();

            var executablePath = _toolResolver.Resolve("db2");

            // For database SAMPLE and folder C:\bk this yields backup db "SAMPLE" to "C:\bk".
            var arguments =
                $"backup db {QuoteArgument(db)} to {QuoteArgument(context.WorkingDirectory)}";

            await _processRunner.RunAsync(
                executablePath,
                arguments,
                TimeSpan.FromMinutes(30),
                context.CancellationToken);

            // The image is the newest file the run left under the folder.
            resultFiles.Add(new DirectoryInfo(context.WorkingDirectory).GetFiles("*", SearchOption.AllDirectories)
                .OrderBy(f => f.LastWriteTimeUtc).Last().FullName);
        }

        return resultFiles;
    }

    /// <summary>
    /// Quotes a value for the Windows argument parser: backslashes are kept as they are unless they
    /// come before a quote, where they are doubled and the quote is escaped. So a"b becomes "a\"b",
    /// and null becomes "".
    /// </summary>
    private static string QuoteArgument(string value)
    {
        var sb = new StringBuilder("\"");
        var backslashes = 0;
        foreach (var c in value ?? string.Empty)
        {
            if (c == '\\')
            {
                backslashes++;
                continue;
            }
            if (c == '"')
                sb.Append('\\', backslashes * 2 + 1);
            else
                sb.Append('\\', backslashes);
            sb.Append(c);
            backslashes = 0;
        }
        // Trailing backslashes are doubled so they do not escape the closing quote, so C:\bk\
        // becomes "C:\bk\\".
        sb.Append('\\', backslashes * 2);
        sb.Append('"');
        return sb.ToString();
    }

    /// <summary>
    /// Accepts only a Full strategy with at least one database name and a non-blank working
    /// directory, and throws before any folder or process is touched.
    /// </summary>
    private static void ValidateContext(BackupJobContext context)
    {
        if (context == null)
            throw new ArgumentNullException(nameof(context));

        if (context.Strategy != BackupStrategy.Full)
            throw new NotSupportedException("Bu provider yalnızca Full backup destekler.");

        if (context.DatabaseNames == null || !context.DatabaseNames.Any())
            throw new InvalidOperationException("Yedeklenecek veritabanı seçilmedi.");

        if (string.IsNullOrWhiteSpace(context.WorkingDirectory))
            throw new InvalidOperationException("WorkingDirectory boş olamaz.");
    }
}
