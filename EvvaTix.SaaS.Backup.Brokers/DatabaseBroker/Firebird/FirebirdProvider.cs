/*
 * Works with the single Firebird database file named by the job: it tests the connection, runs
 * SQL, reports that file as the only selectable database and backs it up with the external gbak
 * tool. The connection string is checked and built once in the constructor, which also requires
 * all three dependencies to be non-null. CreateBackupAsync validates the context and resolves gbak
 * once. Then, for each selected name, it runs gbak into a timestamped .fbk file in the working
 * directory and returns those paths.
 */
using FirebirdSql.Data.FirebirdClient;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Shared.Abstractions;
using EvvaTix.SaaS.Backup.Shared.Dtos;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace EvvaTix.SaaS.Backup.Brokers.DatabaseBroker.Firebird;

public class FirebirdProvider : IDatabaseDiscoveryProvider, IBackupSource
{
    public DatabaseType Type => DatabaseType.Firebird;

    private readonly DatabaseJob _job;
    private readonly string _connectionString;
    private readonly IExternalToolResolver _toolResolver;
    private readonly IProcessRunner _processRunner;

    public FirebirdProvider(
        DatabaseJob job,
        IExternalToolResolver toolResolver,
        IProcessRunner processRunner)
    {
        _job = job ?? throw new ArgumentNullException(nameof(job));
        _toolResolver = toolResolver ?? throw new ArgumentNullException(nameof(toolResolver));
        _processRunner = processRunner ?? throw new ArgumentNullException(nameof(processRunner));

        _connectionString = BuildConnectionString();
    }

    private string BuildConnectionString()
    {
        if (string.IsNullOrWhiteSpace(_job.DatabasePath))
            throw new InvalidOperationException("Firebird için DatabasePath zorunludur.");

        if (string.IsNullOrWhiteSpace(_job.Username))
            throw new InvalidOperationException("Username boş olamaz.");

        if (string.IsNullOrWhiteSpace(_job.Password))
            throw new InvalidOperationException("Password boş olamaz.");

        // Dialect 3 and UTF8 are fixed for every connection; ServerAddress and Port are not
        // checked, unlike the other values.
        return $"User={_job.Username};" +
               $"Password={_job.Password};" +
               $"Database={_job.DatabasePath};" +
               $"DataSource={_job.ServerAddress};" +
               $"Port={_job.Port};" +
               $"Dialect=3;" +
               $"Charset=UTF8;";
    }

    /// <summary>
    /// Opens no connection: the single entry's name is DatabasePath's file name without its
    /// extension, so /data/shop.fdb gives shop.
    /// </summary>
    public async Task<List<DatabaseSelectionItem>> GetDatabasesAsync()
    {
        return new List<DatabaseSelectionItem>
        {
            new DatabaseSelectionItem
            {
                Name = Path.GetFileNameWithoutExtension(_job.DatabasePath),
                Size = "-",
                IsSystemDb = false,
                IsSelected = false
            }
        };
    }

    /// <summary>
    /// Failures opening the connection come back as a failed result with the exception message
    /// instead of being thrown.
    /// </summary>
    public async Task<TaskResult> TestConnectionAsync()
    {
        try
        {
            await using var connection = new FbConnection(_connectionString);
            await connection.OpenAsync();
            return new TaskResult(true, "Firebird bağlantısı başarılı.");
        }
        catch (Exception ex)
        {
            return new TaskResult(false, ex.Message);
        }
    }

    /// <summary>
    /// Opens and disposes its own connection, returns true after the statement completes, and lets
    /// errors propagate.
    /// </summary>
    public async Task<bool> ExecuteNonQueryAsync(string sql)
    {
        await using var connection = new FbConnection(_connectionString);
        await connection.OpenAsync();

        await using var command = new FbCommand(sql, connection);
        await command.ExecuteNonQueryAsync();

        return true;
    }

    public async Task<List<string>> CreateBackupAsync(BackupJobContext context)
    {
        ValidateContext(context);

        var resultFiles = new List<string>();

        // Resolved once before the loop, so every entry in the list uses the same gbak executable.
        var gbak = _toolResolver.Resolve("gbak");

        foreach (var dbName in context.DatabaseNames)
        {
            // UTC time to the second, so name SHOP gives a file named SHOP_ followed by that stamp
            // and .fbk.
            var timestamp = DateTime.UtcNow.ToString("yyyyMMdd_HHmmss");
            var fileName = $"{dbName}_{timestamp}.fbk";

            var backupPath = Path.Combine(context.WorkingDirectory, fileName);

            // gbak -b takes the source as server/port:path followed by the target file; each value
            // is quoted so a path or password with spaces stays one argument.
            var arguments =
                $"-b {QuoteArgument($"{_job.ServerAddress}/{_job.Port}:{_job.DatabasePath}")} " +
                $"{QuoteArgument(backupPath)} " +
                $"-user {QuoteArgument(_job.Username)} " +
                $"-password {QuoteArgument(_job.Password)}";

            try
            {
                await _processRunner.RunAsync(
                    gbak,
                    arguments,
                    TimeSpan.FromMinutes(30),
                    context.CancellationToken);
            }
            catch (Exception ex)
            {
                // Any failure, cancellation included, is rethrown as a plain Exception with the
                // original as InnerException, so callers must look there to tell a cancel from a
                // tool error.
                throw new Exception("Firebird backup başarısız: " + ex.Message, ex);
            }

            // Added only after gbak returns without an exception; whether the file exists is not
            // checked.
            resultFiles.Add(backupPath);
        }

        return resultFiles;
    }

    /// <summary>
    /// Quotes for the Windows argument parser: a quote is escaped and the backslashes before it are
    /// doubled, so a"b becomes "a\"b" and null becomes "".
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
        // Doubled so trailing backslashes do not escape the closing quote, so dir\ becomes
        // "dir\\".
        sb.Append('\\', backslashes * 2);
        sb.Append('"');
        return sb.ToString();
    }

    /// <summary>
    /// Rejects, in this order, a null context, any strategy other than Full, a null or empty name
    /// list and a blank working directory, before gbak is resolved.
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
