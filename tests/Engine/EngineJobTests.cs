using System.Diagnostics;
using System.Security.Cryptography;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Security;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;
using Xunit;
using static EvvaTix.SaaS.Backup.Tests.Engine.Agent;

namespace EvvaTix.SaaS.Backup.Tests.Engine;

// The backup jobs as the file and database sets screens start them; needs the servers of tests/services.sh.
public class EngineJobTests
{
    [Fact]
    public async Task FileSetWithTwoSourcesKeepsAVersionPerRunAndRestoresTheChangedFile()
    {
        var agent = new Agent();
        var one = agent.Folder("one", ("a.txt", "alpha"), ("sub/b.txt", "beta"));
        var two = agent.Folder("two", ("c.txt", "gamma"));
        var job = agent.FileSet("Belgeler", one, two);
        job.BackupTargetType = BackupTargetType.Local;
        job.DestinationPath = Path.Combine(agent.Dir, "kopya", "yeni");
        agent.Get<DatabaseService>().SaveDocumentJob(job);
        var manager = agent.Get<IBackupFileManager>();

        var first = await manager.ExecuteAsync(job.Id);
        Assert.Equal((3, 0), (first.SuccessCount, first.FailedCount));
        Assert.Equal("beta", File.ReadAllText(Path.Combine(job.DestinationPath, "sub", "b.txt")));

        File.WriteAllText(Path.Combine(two, "c.txt"), "gamma, changed");
        await manager.ExecuteAsync(job.Id);

        var versions = agent.Get<DatabaseService>().GetDocumentBackupHistory(job.Id);
        Assert.Equal(2, versions.Count);
        Assert.All(versions, v => Assert.Equal(("Belgeler", true), (v.JobName, v.IsSuccessful)));
        Assert.Equal(14, versions[1].TotalOriginalSize);
        var changed = versions[0].Files.Single(f => f.RelativePath == "c.txt");
        Assert.Equal(14, changed.Size);

        var target = Path.Combine(agent.Dir, "geri", "c.txt");
        var s = agent.Settings;
        await agent.Get<StorageExplorerFileService>().DownloadFileAsync(s.TenantId, s.TenantIdentifier, s.DeviceId, s.DeviceFriendlyName, changed, target);
        Assert.Equal("gamma, changed", File.ReadAllText(target));
        Assert.Equal(BackupJobStatus.Completed, agent.Get<DatabaseService>().GetDocumentJobById(job.Id)!.LastStatus);
    }

    [Fact]
    public async Task PostgreSqlSetKeepsOneVersionWhoseChunksRestoreToADumpPgRestoreReads()
    {
        var agent = new Agent();
        var job = new DatabaseJob
        {
            Id = Guid.NewGuid(), JobName = "Muhasebe", DatabaseType = DatabaseType.PostgreSql, Strategy = BackupStrategy.Full,
            ServerAddress = Env("PG_HOST"), Port = int.Parse(Env("PG_PORT")), Username = Env("PG_USER"), Password = Env("PG_PASSWORD"),
            MaintenanceDb = "postgres", SelectedDatabases = { "chrono_test" }, DestinationPath = Path.Combine(agent.Dir, "dumps"), MaxVersionsToKeep = 1
        };
        agent.Get<DatabaseService>().SaveDatabaseJob(job);
        var manager = agent.Get<IBackupDatabaseManager>();

        Assert.Equal(1, (await manager.ExecuteAsync(job.Id)).SuccessCount);
        await Task.Delay(1100); // a dump made in another second differs in its header
        var result = await manager.ExecuteAsync(job.Id);

        // Retention removed the first version and the collector its dump.
        var explorer = agent.Get<StorageExplorerDatabaseService>();
        var version = Assert.Single(explorer.GetDatabaseBackups());
        Assert.Equal(version.Chunks.Select(c => c.Hash).ToHashSet(), await agent.StoredChunks("database"));

        var dump = Path.Combine(agent.Dir, "geri", "chrono_test.bak");
        await explorer.DownloadDatabaseAsync(version, dump);
        var restore = Process.Start(new ProcessStartInfo("pg_restore", $"--list \"{dump}\"") { RedirectStandardOutput = true })!;
        var list = await restore.StandardOutput.ReadToEndAsync();
        await restore.WaitForExitAsync();
        Assert.Equal(0, restore.ExitCode);
        Assert.Contains("TABLE public items", list);

        var saved = agent.Get<DatabaseService>().GetDatabaseJobById(job.Id)!;
        Assert.Equal((BackupJobStatus.Completed, result.TotalSizeByte), (saved.LastStatus, saved.LastBackupSize));
        Assert.NotNull(saved.LastRun);
    }

    [Fact]
    public async Task RetentionOfOneSetLeavesOtherSetsAloneAndTheCollectorFreesTheRemovedChunks()
    {
        var agent = new Agent();
        var manager = agent.Get<IBackupFileManager>();
        var other = agent.FileSet("Diğer", agent.Folder("other", ("x.txt", "other set")));
        await manager.ExecuteAsync(other.Id);

        var folder = agent.Folder("kept", ("a.txt", "first text"), ("b.txt", "stays"));
        var job = agent.FileSet("Tek", folder);
        job.MaxVersionsToKeep = 1;
        agent.Get<DatabaseService>().SaveDocumentJob(job);
        await manager.ExecuteAsync(job.Id);
        File.WriteAllText(Path.Combine(folder, "a.txt"), "second text, longer");
        await manager.ExecuteAsync(job.Id);

        // Two versions may stay, but the kept one is now two days old and the set keeps files one day.
        (job.MaxVersionsToKeep, job.FileRetentionDays) = (2, 1);
        agent.Get<DatabaseService>().SaveDocumentJob(job);
        var aged = agent.Get<DatabaseService>().GetDocumentBackupHistory(job.Id)[0];
        aged.CreatedAtUtc = DateTime.UtcNow.AddDays(-2);
        agent.Get<IFileVersionRepository>().Update(aged);
        await manager.ExecuteAsync(job.Id);

        var history = agent.Get<DatabaseService>().GetDocumentBackupHistory(job.Id);
        Assert.Equal(new[] { false, true, true }, history.Select(v => v.IsDeleted));
        Assert.False(Assert.Single(agent.Get<DatabaseService>().GetDocumentBackupHistory(other.Id)).IsDeleted);

        var s = agent.Settings;
        await agent.Get<IChunkGarbageCollector>().CleanupAsync(s.TenantId, s.TenantIdentifier, s.DeviceId, s.DeviceFriendlyName, "file");
        string Hash(BackupVersion v, string name) => v.Files.Single(f => f.RelativePath == name).Chunks.Single().Hash;
        var stored = await agent.StoredChunks("file");
        Assert.DoesNotContain(Hash(history[1], "a.txt"), stored);
        Assert.Subset(stored, new HashSet<string> { Hash(history[0], "a.txt"), Hash(history[0], "b.txt") });
        Assert.Contains(agent.Get<DatabaseService>().GetDocumentBackupHistory(other.Id)[0].Files[0].Chunks[0].Hash, stored);
    }

    [Fact]
    public async Task RansomwareDetectionStopsAFolderOfEncryptedFilesBeforeAnyUpload()
    {
        var agent = new Agent(detectRansomware: true);
        var folder = agent.Folder("kurban", ("README_DECRYPT_FILES.txt", "Dosyalarınız şifrelendi. Ödeme için bize yazın."));
        for (int i = 0; i < 3; i++)
            File.WriteAllBytes(Path.Combine(folder, $"fatura{i}.xlsx.locked"), RandomNumberGenerator.GetBytes(64 * 1024));
        var job = agent.FileSet("Faturalar", folder);

        var ex = await Assert.ThrowsAsync<SecurityException>(() => agent.Get<IBackupFileManager>().ExecuteAsync(job.Id));
        Assert.Equal("SEC-RANSOMWARE-DETECTED", ex.Code);
        Assert.Empty(await agent.StoredChunks("file"));
        Assert.Empty(agent.Get<DatabaseService>().GetDocumentBackupHistory(job.Id));
    }

    [Fact]
    public async Task FileSetWithNoSourcePathFailsWithItsMessage()
    {
        var agent = new Agent();
        var job = agent.FileSet("Boş");
        var ex = await Assert.ThrowsAsync<Exception>(() => agent.Get<IBackupFileManager>().ExecuteAsync(job.Id));
        Assert.Equal("Kaynak yol tanımlanmamış.", ex.Message);
    }
}
