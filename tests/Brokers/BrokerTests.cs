/*
 * Integration tests that drive the real dump tools, the process runner and the S3 chunk storage
 * against live servers. Job builds a DatabaseJob from environment variables named by a prefix.
 * Backup passes that job through BackupSourceFactory to the provider's backup source. Context
 * gives each run a new temporary working folder with chrono_test selected. The shared Resolver and
 * Runner serve both the discovery factory and the backup factory. The last two tests exercise the
 * runner's cancellation and the chunk storage's round trip on their own.
 */
using EvvaTix.SaaS.Backup.Infrastructure.Factories;
using EvvaTix.SaaS.Backup.Infrastructure.Minio;
using EvvaTix.SaaS.Backup.Infrastructure.SystemTools;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;
using Xunit;
using static EvvaTix.SaaS.Backup.Tests.Engine.Agent;

namespace EvvaTix.SaaS.Backup.Tests.Brokers;

// Needs the PostgreSQL, MariaDB, Firebird and S3 (moto) servers that tests/services.sh starts,
// each with a database chrono_test holding a table items.
public class BrokerTests
{
    /// <summary>
    /// Only Firebird takes a database file path, from FB_DATABASE; the other types get an empty
    /// path. Env throws if a variable is unset, so a missing _PORT fails before int.Parse runs.
    /// </summary>
    static DatabaseJob Job(DatabaseType type, string prefix) => new()
    {
        DatabaseType = type, ServerAddress = Env(prefix + "_HOST"), Port = int.Parse(Env(prefix + "_PORT")),
        Username = Env(prefix + "_USER"), Password = Env(prefix + "_PASSWORD"),
        MaintenanceDb = "postgres", DatabasePath = type == DatabaseType.Firebird ? Env("FB_DATABASE") : ""
    };

    static readonly ExternalToolResolver Resolver = new();
    static readonly ProcessRunner Runner = new();

    static Task<List<string>> Backup(DatabaseJob job, BackupJobContext context) =>
        new BackupSourceFactory(Resolver, Runner).Create(job).CreateBackupAsync(context);

    /// <summary>
    /// Every call makes a new folder, so dumps from different runs never share one. Only the
    /// success test deletes its folder afterwards.
    /// </summary>
    static BackupJobContext Context() => new()
    {
        WorkingDirectory = Directory.CreateTempSubdirectory("chrono-dump").FullName, DatabaseNames = { "chrono_test" }, Strategy = BackupStrategy.Full
    };

    [Theory]
    [InlineData(DatabaseType.PostgreSql, "PG")]
    [InlineData(DatabaseType.MySql, "MYSQL")]
    [InlineData(DatabaseType.Firebird, "FB")]
    public async Task ListsTheServersDatabasesAndBacksOneUp(DatabaseType type, string prefix)
    {
        var job = Job(type, prefix);
        // Discovery and backup each reach the server on their own, so both must find chrono_test.
        var databases = await new DatabaseDiscoveryFactory(Resolver, Runner).Create(type, job).GetDatabasesAsync();
        Assert.Contains(databases, d => d.Name == "chrono_test");

        var context = Context();
        // Assert.Single requires exactly one output file for the one selected database.
        var file = Assert.Single(await Backup(job, context));

        // The dump tool wrote it into the working folder, and its header names the database.
        Assert.Equal(context.WorkingDirectory, Path.GetDirectoryName(file));
        Assert.Contains("chrono_test", File.ReadAllText(file));
        Directory.Delete(context.WorkingDirectory, true);
    }

    [Theory]
    [InlineData(DatabaseType.PostgreSql, "PG", "PostgreSQL backup başarısız")]
    [InlineData(DatabaseType.MySql, "MYSQL", "MySQL backup başarısız")]
    [InlineData(DatabaseType.Firebird, "FB", "Firebird backup başarısız")]
    public async Task WrongPasswordFailsWithTheProvidersMessage(DatabaseType type, string prefix, string message)
    {
        var job = Job(type, prefix);
        // Only the password differs from a working job. ThrowsAsync<Exception> matches the exact
        // type, so each provider must raise a plain Exception whose message starts with its own
        // prefix.
        job.Password = "wrong";
        var ex = await Assert.ThrowsAsync<Exception>(() => Backup(job, Context()));
        Assert.StartsWith(message, ex.Message);
    }

    [Fact]
    public async Task CancelledToolIsKilledAndReportedAsCancelled()
    {
        var marker = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        // The token fires after 300 ms, before the shell's 1 s sleep ends, so touch runs only if
        // the child process outlives the cancel.
        using var cts = new CancellationTokenSource(300);
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
            Runner.RunAsync("sh", $"-c \"sleep 1; touch {marker}\"", TimeSpan.FromMinutes(1), cts.Token));
        // Waiting 1.5 s gives a surviving process time to reach touch. A missing marker therefore
        // shows the process was killed, not merely abandoned.
        await Task.Delay(1500);
        Assert.False(File.Exists(marker));
    }

    [Fact]
    public async Task ChunkIsStoredFoundDownloadedAndDeleted()
    {
        // Built as the agent builds it from its stored settings; moto takes any keys.
        var storage = new MinioChunkStorage(new MinioUploader("chrono", "chrono", Env("S3_URL"), Env("S3_BUCKET")));
        // A random GUID's 16 bytes make the content, and so its SHA-256 key, new on every run.
        var data = Guid.NewGuid().ToByteArray();
        var hash = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(data));

        await storage.UploadChunkAsync("t1", "tenant", "d1", "pc", "Database", hash, new MemoryStream(data));
        // This lookup uses the hash alone, with no tenant or device path parts.
        Assert.True(await storage.ChunkExistsByHashAsync(hash));

        var copy = new MemoryStream();
        using (var stream = await storage.DownloadChunkAsync("t1", "tenant", "d1", "pc", "Database", hash))
            await stream.CopyToAsync(copy);
        Assert.Equal(data, copy.ToArray());

        await storage.DeleteChunkAsync("t1", "tenant", "d1", "pc", "Database", hash);
        // After the delete, the lookup by path parts must also report the chunk gone.
        Assert.False(await storage.ChunkExistsAsync("t1", "tenant", "d1", "pc", "Database", hash));
    }
}
