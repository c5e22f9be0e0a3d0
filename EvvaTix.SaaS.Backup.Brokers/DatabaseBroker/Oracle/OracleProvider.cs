/*
 * Lists an Oracle server's schemas, tests connectivity, runs single statements and exports
 * selected schemas with the external expdp tool. The constructor validates the job and builds a
 * connection string addressed by either SID or service name, and each query method opens its own
 * connection with it. A backup first asks the server for the DATA_PUMP_DIR path. Then, for each
 * schema, it writes a temporary parameter file holding the credentials, runs expdp with it and
 * deletes it, and it returns dump paths built from that server directory.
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
using Oracle.ManagedDataAccess.Client;

namespace EvvaTix.SaaS.Backup.Brokers.DatabaseBroker.Oracle;


public class OracleProvider:IDatabaseDiscoveryProvider,IBackupSource
    {
        private readonly DatabaseJob _job;
        private readonly string _connectionString;
        private readonly IExternalToolResolver _toolResolver;
        private readonly IProcessRunner _processRunner;

        public DatabaseType Type => DatabaseType.Oracle;

        public OracleProvider(DatabaseJob job, IExternalToolResolver toolResolver, IProcessRunner processRunner)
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

            string dataSource;

            // IsSidSelected decides which identifier is required and used. For host db1, port 1521
            // and service ORCL, the data source becomes
            // (DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=db1)(PORT=1521))(CONNECT_DATA=(SERVICE_NAME=ORCL))).
            if (_job.IsSidSelected)
            {
                if (string.IsNullOrWhiteSpace(_job.Sid))
                    throw new InvalidOperationException("SID boş olamaz.");

                dataSource =
                    $"(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST={_job.ServerAddress})(PORT={_job.Port}))" +
                    $"(CONNECT_DATA=(SID={_job.Sid})))";
            }
            else
            {
                if (string.IsNullOrWhiteSpace(_job.ServiceName))
                    throw new InvalidOperationException("ServiceName boş olamaz.");

                dataSource =
                    $"(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST={_job.ServerAddress})(PORT={_job.Port}))" +
                    $"(CONNECT_DATA=(SERVICE_NAME={_job.ServiceName})))";
            }

            return
                $"User Id={_job.Username};Password={_job.Password};Data Source={dataSource};";
        }

        public async Task<List<DatabaseSelectionItem>> GetDatabasesAsync()
        {
            var result = new List<DatabaseSelectionItem>();

            await using var connection = new OracleConnection(_connectionString);
            await connection.OpenAsync();

            // Every account in ALL_USERS is offered as a schema and no size is read; names that
            // start with SYS, matched case-sensitively, such as SYS or SYSTEM, are flagged as
            // system schemas.
            const string query = "SELECT USERNAME FROM ALL_USERS ORDER BY USERNAME";

            await using var command = new OracleCommand(query, connection);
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
        /// Connection errors come back as a false result carrying the exception message.
        /// </summary>
        public async Task<TaskResult> TestConnectionAsync()
        {
            try
            {
                await using var connection = new OracleConnection(_connectionString);
                await connection.OpenAsync();

                return new TaskResult(true, "Oracle bağlantısı başarılı.");
            }
            catch (Exception ex)
            {
                return new TaskResult(false, ex.Message);
            }
        }

        /// <summary>
        /// Returns true once the statement completes; errors are thrown instead.
        /// </summary>
        public async Task<bool> ExecuteNonQueryAsync(string sql)
        {
            await using var connection = new OracleConnection(_connectionString);
            await connection.OpenAsync();

            await using var command = new OracleCommand(sql, connection);
            await command.ExecuteNonQueryAsync();

            return true;
        }


    public async Task<List<string>> CreateBackupAsync(BackupJobContext context)
    {
        ValidateContext(context);

        var resultFiles = new List<string>();

        string toolPath = _toolResolver.Resolve("expdp");

        // Rebuilds the same descriptor as the connection string for expdp's userid; the
        // constructor has already checked that the chosen SID or service name is present.
        string connectString = _job.IsSidSelected
            ? $"(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST={_job.ServerAddress})(PORT={_job.Port}))(CONNECT_DATA=(SID={_job.Sid})))"
            : $"(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST={_job.ServerAddress})(PORT={_job.Port}))(CONNECT_DATA=(SERVICE_NAME={_job.ServiceName})))";

        // expdp writes into the server's DATA_PUMP_DIR, so the dumps are returned from there.
        await using var connection = new OracleConnection(_connectionString);
        await connection.OpenAsync();
        // The directory path is read once through a bound parameter and reused to build every
        // returned path.
        await using var command = new OracleCommand("SELECT DIRECTORY_PATH FROM ALL_DIRECTORIES WHERE DIRECTORY_NAME = :name", connection);
        command.Parameters.Add(new OracleParameter("name", "DATA_PUMP_DIR"));
        string dataPumpDir = (string)await command.ExecuteScalarAsync();

        foreach (var database in context.DatabaseNames)
        {
            // The dump file and the parameter file share a UTC timestamp for each schema, so
            // schema HR yields HR_yyyyMMdd_HHmmss.dmp and a matching .par file in the working
            // directory.
            string timestamp = DateTime.UtcNow.ToString("yyyyMMdd_HHmmss");
            string dumpFile = $"{database}_{timestamp}.dmp";

            // The credentials go in a parameter file that only this user can read, not on the
            // command line, where the process list would show the password.
            string parFile = Path.Combine(context.WorkingDirectory, $"{database}_{timestamp}.par");
            // The file is created empty and narrowed to owner read and write before the
            // credentials are written, so the secret is never in the file under default
            // permissions; on Windows the mode change is skipped.
            File.WriteAllText(parFile, string.Empty);
            if (!OperatingSystem.IsWindows())
                File.SetUnixFileMode(parFile, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            File.WriteAllText(parFile, $"userid=\"{_job.Username}/{_job.Password}@{connectString}\"");

            // Each key=value pair is quoted as a whole, for example "schemas=HR".
            // directory=DATA_PUMP_DIR names the Oracle directory object, not a local path.
            string arguments =
                $"{QuoteArgument($"parfile={parFile}")} " +
                $"{QuoteArgument($"schemas={database}")} " +
                $"directory=DATA_PUMP_DIR " +
                $"{QuoteArgument($"dumpfile={dumpFile}")}";

            try
            {
                await _processRunner.RunAsync(
                    toolPath,
                    arguments,
                    TimeSpan.FromMinutes(60),
                    context.CancellationToken);
            }
            catch (Exception ex)
            {
                // Failures, cancellation included, are rewrapped as a plain Exception and stop the
                // loop, so dumps already made are not returned.
                throw new Exception($"Oracle backup başarısız: {ex.Message}", ex);
            }
            finally
            {
                // Deletes the credentials file whether the export succeeded, failed or was
                // cancelled.
                File.Delete(parFile);
            }

            // The returned path joins the server's directory path with the dump name rather than
            // pointing into the working directory.
            resultFiles.Add(Path.Combine(dataPumpDir, dumpFile));
        }

        return resultFiles;
    }

    /// <summary>
    /// Quotes a value using the usual backslash rules. A quote and the backslashes before it are
    /// escaped, so a\"b becomes "a\\\"b", and trailing backslashes are doubled so they cannot
    /// escape the closing quote.
    /// </summary>
    private static string QuoteArgument(string value)
    {
        string escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
        escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
        return "\"" + escaped + "\"";
    }

    /// <summary>
    /// Requires a non-null context with the Full strategy, at least one schema name and a working
    /// directory to hold the parameter files.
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
