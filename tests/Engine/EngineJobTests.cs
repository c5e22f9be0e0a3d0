/*
 * End-to-end tests of file and database backup jobs run through the agent's own service graph.
 * Each test builds a new Agent with its own tenant, LiteDB file and temp folders. A job is saved
 * through DatabaseService and run through IBackupFileManager or IBackupDatabaseManager. The
 * outcome is read back from the version history, the job status, the chunk store and the restore
 * services. Stubs passed through the Agent constructor's add callback make uploads or retention
 * fail, or trigger cancellation at a set point. Together the tests cover versioning, retention,
 * chunk collection, restore overwrite, failure status and ransomware blocking.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Runtime;
using EvvaTix.SaaS.Backup.Agent.Core.Security;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;
using Microsoft.Extensions.DependencyInjection;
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
        // FileSet saved the job with a cloud target; these lines switch it to a local folder and
        // save it again.
        job.BackupTargetType = BackupTargetType.Local;
        // The kopya/yeni folders do not exist yet, so the run has to create them.
        job.DestinationPath = Path.Combine(agent.Dir, "kopya", "yeni");
        agent.Get<DatabaseService>().SaveDocumentJob(job);
        var manager = agent.Get<IBackupFileManager>();

        var first = await manager.ExecuteAsync(job.Id);
        // Three files across both sources; sub/b.txt keeps its subfolder under the destination.
        Assert.Equal((3, 0), (first.SuccessCount, first.FailedCount));
        Assert.Equal("beta", File.ReadAllText(Path.Combine(job.DestinationPath, "sub", "b.txt")));

        File.WriteAllText(Path.Combine(two, "c.txt"), "gamma, changed");
        await manager.ExecuteAsync(job.Id);

        var versions = agent.Get<DatabaseService>().GetDocumentBackupHistory(job.Id);
        // Each run gives one version, even though only c.txt changed in the second run.
        Assert.Equal(2, versions.Count);
        Assert.All(versions, v => Assert.Equal(("Belgeler", true), (v.JobName, v.IsSuccessful)));
        // History is newest first, so versions[1] is the first run: alpha (5) + beta (4) + gamma
        // (5) = 14 bytes.
        Assert.Equal(14, versions[1].TotalOriginalSize);
        var changed = versions[0].Files.Single(f => f.RelativePath == "c.txt");
        // "gamma, changed" is 14 bytes, recorded on the newest version.
        Assert.Equal(14, changed.Size);

        // The target holds a longer, different file, which the restore replaces whole.
        var target = Path.Combine(Directory.CreateDirectory(Path.Combine(agent.Dir, "geri")).FullName, "c.txt");
        // The target text is 38 bytes, longer than the 14-byte restore, so a write over only its
        // start would leave a stale tail.
        File.WriteAllText(target, "an older and longer file at the target");
        var s = agent.Settings;
        await agent.Get<StorageExplorerFileService>().DownloadFileAsync(s.TenantId, s.TenantIdentifier, s.DeviceId, s.DeviceFriendlyName, changed, target);
        Assert.Equal("gamma, changed", File.ReadAllText(target));
        // The job record itself ends the two runs marked Completed.
        Assert.Equal(BackupJobStatus.Completed, agent.Get<DatabaseService>().GetDocumentJobById(job.Id)!.LastStatus);
    }

    [Fact]
    public async Task PostgreSqlSetKeepsOneVersionWhoseChunksRestoreToADumpPgRestoreReads()
    {
        var agent = new Agent();
        var job = PostgreSqlSet(agent);
        var manager = agent.Get<IBackupDatabaseManager>();

        // MaxVersionsToKeep is 1 in PostgreSqlSet, so the second run must retire this first
        // version.
        Assert.Equal(1, (await manager.ExecuteAsync(job.Id)).SuccessCount);
        await Task.Delay(1100); // a dump made in another second differs in its header
        var result = await manager.ExecuteAsync(job.Id);

        // Retention removed the first version and the collector its dump.
        var explorer = agent.Get<StorageExplorerDatabaseService>();
        var version = Assert.Single(explorer.GetDatabaseBackups());
        // The comparison is of whole sets: the store for this tenant's database chunks holds
        // exactly the kept version's chunks and none of the first dump's.
        Assert.Equal(version.Chunks.Select(c => c.Hash).ToHashSet(), await agent.StoredChunks("database"));

        // A longer file left at the target by another download is replaced, not resumed.
        var dump = Path.Combine(Directory.CreateDirectory(Path.Combine(agent.Dir, "geri")).FullName, "chrono_test.bak");
        // 1 << 20 is 1 MiB of zeros, so any write that does not truncate the file would leave
        // zeros after the dump's end.
        File.WriteAllBytes(dump, new byte[1 << 20]);
        await explorer.DownloadDatabaseAsync(version, dump);
        // pg_restore --list only reads the archive's table of contents. Exit code 0 plus the items
        // table in the list show that the chunks rebuild an archive it can read.
        var restore = Process.Start(new ProcessStartInfo("pg_restore", $"--list \"{dump}\"") { RedirectStandardOutput = true })!;
        var list = await restore.StandardOutput.ReadToEndAsync();
        await restore.WaitForExitAsync();
        Assert.Equal(0, restore.ExitCode);
        Assert.Contains("TABLE public items", list);

        var saved = agent.Get<DatabaseService>().GetDatabaseJobById(job.Id)!;
        // LastBackupSize must equal the second run's TotalSizeByte, so the job record reflects the
        // latest run.
        Assert.Equal((BackupJobStatus.Completed, result.TotalSizeByte), (saved.LastStatus, saved.LastBackupSize));
        Assert.NotNull(saved.LastRun);
    }

    /// <summary>
    /// Full dumps of chrono_test only, kept to one version, with dumps written first under the
    /// agent's temp folder.
    /// </summary>
    static DatabaseJob PostgreSqlSet(Agent agent)
    {
        var job = new DatabaseJob
        {
            Id = Guid.NewGuid(), JobName = "Muhasebe", DatabaseType = DatabaseType.PostgreSql, Strategy = BackupStrategy.Full,
            ServerAddress = Env("PG_HOST"), Port = int.Parse(Env("PG_PORT")), Username = Env("PG_USER"), Password = Env("PG_PASSWORD"),
            MaintenanceDb = "postgres", SelectedDatabases = { "chrono_test" }, DestinationPath = Path.Combine(agent.Dir, "dumps"), MaxVersionsToKeep = 1
        };
        agent.Get<DatabaseService>().SaveDatabaseJob(job);
        return job;
    }

    /// <summary>Chunk storage that finds no chunk and fails every upload, after running onUpload.</summary>
    sealed class FailingStorage(Action onUpload) : IChunkStorage
    {
        public Task<bool> ChunkExistsAsync(string t, string ti, string d, string df, string b, string h) => Task.FromResult(false);
        public Task UploadChunkAsync(string t, string ti, string d, string df, string b, string h, Stream data) { onUpload(); throw new IOException("S3 erişilemiyor"); }
        public Task<Stream> DownloadChunkAsync(string t, string ti, string d, string df, string b, string h) => throw new NotSupportedException();
        public Task DeleteChunkAsync(string t, string ti, string d, string df, string b, string h) => throw new NotSupportedException();
        public Task<long> GetChunkSizeAsync(string t, string ti, string d, string df, string b, string h) => throw new NotSupportedException();
        public Task<bool> ChunkExistsByHashAsync(string h) => throw new NotSupportedException();
        public Task<IEnumerable<string>> ListChunksAsync(string t, string ti, string d, string df, string b) => throw new NotSupportedException();
        public Task DeleteChunksAsync(string t, string ti, string d, string df, string b, IEnumerable<string> h) => throw new NotSupportedException();
    }

    sealed class FailingRetention : IRetentionService
    {
        /// <summary>
        /// Fails on every call, after the run's data is already stored.
        /// </summary>
        public Task<List<BackupVersion>> ApplyRetentionAsync(Guid jobId, string tenantId, string deviceId, int maxVersionsToKeep) => throw new IOException("S3 erişilemiyor");
    }

    /// <summary>
    /// Reports on the caller's thread, unlike Progress&lt;T&gt;, which posts to a captured context
    /// or the thread pool. The test's cancel therefore happens before the copy continues.
    /// </summary>
    sealed class SyncProgress(Action<BackupProgressReport> report) : IProgress<BackupProgressReport>
    {
        public void Report(BackupProgressReport value) => report(value);
    }

    [Fact]
    public async Task AFailedUploadOrACancelDuringTheCopyEndsAFileSetRunWithNoVersion()
    {
        // This IChunkStorage is added after AddChronoBackupAgent's own, and GetRequiredService
        // returns the last registration, so it replaces the real storage.
        var failing = new Agent(add: s => s.AddSingleton<IChunkStorage>(new FailingStorage(() => { })));
        var cloud = failing.FileSet("Bulut", failing.Folder("src", ("a.txt", "alpha")));
        // No exception is expected: a failed upload ends the run with a status, not a throw.
        await failing.Get<IBackupFileManager>().ExecuteAsync(cloud.Id);

        var agent = new Agent();
        var local = agent.FileSet("Yerel", agent.Folder("src", ("a.txt", "alpha")));
        (local.BackupTargetType, local.DestinationPath) = (BackupTargetType.Local, Path.Combine(agent.Dir, "hedef"));
        agent.Get<DatabaseService>().SaveDocumentJob(local);
        using var cts = new CancellationTokenSource();
        // The token is cancelled inside the first progress report whose message starts with
        // Kopyalama. ExecuteAsync is still expected to return rather than throw.
        await agent.Get<IBackupFileManager>().ExecuteAsync(local.Id, new SyncProgress(r => { if (r.Message.StartsWith("Kopyalama")) cts.Cancel(); }), cts.Token);

        // Both ways of failing must leave no version and mark the job AttentionRequired.
        foreach (var (a, job) in new[] { (failing, cloud), (agent, local) })
        {
            Assert.Empty(a.Get<DatabaseService>().GetDocumentBackupHistory(job.Id));
            Assert.Equal(BackupJobStatus.AttentionRequired, a.Get<DatabaseService>().GetDocumentJobById(job.Id)!.LastStatus);
        }
    }

    [Fact]
    public async Task ACancelDuringTheLastDumpUploadEndsThePostgreSqlRunAsAnError()
    {
        using var cts = new CancellationTokenSource();
        // cts.Cancel runs inside the first upload attempt, so the dump exists but is never stored.
        // A database set then ends as Error, unlike the AttentionRequired a file set gets.
        var agent = new Agent(add: s => s.AddSingleton<IChunkStorage>(new FailingStorage(cts.Cancel)));
        var job = PostgreSqlSet(agent);
        await agent.Get<IBackupDatabaseManager>().ExecuteAsync(job.Id, null, cts.Token);
        Assert.Equal(BackupJobStatus.Error, agent.Get<DatabaseService>().GetDatabaseJobById(job.Id)!.LastStatus);
    }

    [Fact]
    public async Task ARetentionErrorAfterAStoredDumpIsNotedOnTheRuntimeReport()
    {
        var agent = new Agent(add: s => s.AddSingleton<IRetentionService>(new FailingRetention()));
        var job = PostgreSqlSet(agent);
        var s = agent.Settings;
        // The report still reads as a success when retention throws after the dump is stored; the
        // retention message is carried in ErrorMessage.
        var report = await agent.Get<BackupRuntime>().RunDatabaseJobAsync(job.Id, s.TenantId, s.TenantIdentifier, s.DeviceId, s.DeviceFriendlyName);
        Assert.Equal((true, "S3 erişilemiyor"), (report!.IsSuccess, report.ErrorMessage));
        // The new version stays, since the failing retention removed nothing.
        Assert.Single(agent.Get<StorageExplorerDatabaseService>().GetDatabaseBackups());
    }

    [Fact]
    public async Task DeletingAVersionTwiceKeepsTheChunkThatAnotherSetShares()
    {
        var agent = new Agent();
        var manager = agent.Get<IBackupFileManager>();
        // Both sets back up identical content, so their files share one chunk hash.
        var first = agent.FileSet("Bir", agent.Folder("bir", ("a.txt", "ortak")));
        var second = agent.FileSet("İki", agent.Folder("iki", ("a.txt", "ortak")));
        await manager.ExecuteAsync(first.Id);
        await manager.ExecuteAsync(second.Id);

        var version = agent.Get<DatabaseService>().GetDocumentBackupHistory(first.Id).Single();
        var s = agent.Settings;
        // The second delete of the same version must not lower the shared chunk's reference again.
        for (int i = 0; i < 2; i++)
            await agent.Get<BackupVersionService>().DeleteBackupVersionAsync(version.Id, s.TenantId, s.TenantIdentifier, s.DeviceId, s.DeviceFriendlyName);
        // The chunk is still used by the second set's version, so it must remain in the store.
        Assert.Contains(version.Files[0].Chunks[0].Hash, await agent.StoredChunks("file"));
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
        // One version allowed, so the second run retires the first.
        job.MaxVersionsToKeep = 1;
        agent.Get<DatabaseService>().SaveDocumentJob(job);
        await manager.ExecuteAsync(job.Id);
        File.WriteAllText(Path.Combine(folder, "a.txt"), "second text, longer");
        await manager.ExecuteAsync(job.Id);

        // Two versions may stay, but the kept one is now two days old and the set keeps files one day.
        (job.MaxVersionsToKeep, job.FileRetentionDays) = (2, 1);
        agent.Get<DatabaseService>().SaveDocumentJob(job);
        // Index 0 is the newest version. Backdating it two days puts it past FileRetentionDays = 1
        // once the next run applies retention.
        var aged = agent.Get<DatabaseService>().GetDocumentBackupHistory(job.Id)[0];
        aged.CreatedAtUtc = DateTime.UtcNow.AddDays(-2);
        // Update writes the backdated timestamp straight through the version repository.
        agent.Get<IFileVersionRepository>().Update(aged);
        await manager.ExecuteAsync(job.Id);

        var history = agent.Get<DatabaseService>().GetDocumentBackupHistory(job.Id);
        // Newest first: only the third run's version is kept. The aged one goes by age, and the
        // first went by the count limit earlier.
        Assert.Equal(new[] { false, true, true }, history.Select(v => v.IsDeleted));
        // Retention is scoped to the job, so the other set's single version is untouched.
        Assert.False(Assert.Single(agent.Get<DatabaseService>().GetDocumentBackupHistory(other.Id)).IsDeleted);

        var s = agent.Settings;
        await agent.Get<IChunkGarbageCollector>().CleanupAsync(s.TenantId, s.TenantIdentifier, s.DeviceId, s.DeviceFriendlyName, "file");
        // Assumes each named file is held in exactly one chunk.
        string Hash(BackupVersion v, string name) => v.Files.Single(f => f.RelativePath == name).Chunks.Single().Hash;
        var stored = await agent.StoredChunks("file");
        // The collector frees the removed version's a.txt chunk, while the kept version's chunks
        // and the other set's chunk stay.
        Assert.DoesNotContain(Hash(history[1], "a.txt"), stored);
        Assert.Subset(stored, new HashSet<string> { Hash(history[0], "a.txt"), Hash(history[0], "b.txt") });
        Assert.Contains(agent.Get<DatabaseService>().GetDocumentBackupHistory(other.Id)[0].Files[0].Chunks[0].Hash, stored);
    }

    [Fact]
    public async Task RansomwareDetectionStopsAFolderOfEncryptedFilesBeforeAnyUpload()
    {
        var agent = new Agent(detectRansomware: true);
        // A ransom note plus three 64 KiB files of random bytes with a .locked suffix.
        var folder = agent.Folder("kurban", ("README_DECRYPT_FILES.txt", "Dosyalarınız şifrelendi. Ödeme için bize yazın."));
        for (int i = 0; i < 3; i++)
            File.WriteAllBytes(Path.Combine(folder, $"fatura{i}.xlsx.locked"), RandomNumberGenerator.GetBytes(64 * 1024));
        var job = agent.FileSet("Faturalar", folder);

        // Detection throws a SecurityException carrying a code instead of returning a result, and
        // nothing is uploaded or recorded before it.
        var ex = await Assert.ThrowsAsync<SecurityException>(() => agent.Get<IBackupFileManager>().ExecuteAsync(job.Id));
        Assert.Equal("SEC-RANSOMWARE-DETECTED", ex.Code);
        Assert.Empty(await agent.StoredChunks("file"));
        Assert.Empty(agent.Get<DatabaseService>().GetDocumentBackupHistory(job.Id));
    }

    [Fact]
    public async Task FileSetWithNoSourcePathFailsWithItsMessage()
    {
        var agent = new Agent();
        // With no sources the job is saved with an empty SourcePaths list.
        var job = agent.FileSet("Boş");
        // ThrowsAsync<Exception> needs the exact Exception type, not a subclass.
        var ex = await Assert.ThrowsAsync<Exception>(() => agent.Get<IBackupFileManager>().ExecuteAsync(job.Id));
        Assert.Equal("Kaynak yol tanımlanmamış.", ex.Message);
    }
}
