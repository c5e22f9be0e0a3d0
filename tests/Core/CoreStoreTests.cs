/*
 * Unit tests of the agent's local LiteDB store and its services, each over its own temporary
 * database file from TempDb. They check three things: SaveSettings encrypts secrets on disk
 * without changing the caller's object, TransferEngine counts references per chunk hash, and
 * JobStateManager's running-then-completed calls leave a final state. A last test checks where
 * GetAgentDataDirectory puts its folder. MemoryChunkStorage gives TransferEngine a chunk store
 * held in memory and keyed only by hash.
 */
using System.Text;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Engine;
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;
using Xunit;

namespace EvvaTix.SaaS.Backup.Tests.Core;

public class CoreStoreTests
{
    /// <summary>Chunk storage held in memory for the transfer engine.</summary>
    private class MemoryChunkStorage : IChunkStorage
    {
        /// <summary>
        /// Keyed by hash alone; the tenant, device and type arguments are ignored, so identical
        /// data always maps to one entry.
        /// </summary>
        private readonly Dictionary<string, byte[]> _chunks = new();
        public Task<bool> ChunkExistsAsync(string t, string ti, string d, string df, string b, string h) => Task.FromResult(_chunks.ContainsKey(h));
        public async Task UploadChunkAsync(string t, string ti, string d, string df, string b, string h, Stream data)
        {
            var ms = new MemoryStream();
            await data.CopyToAsync(ms);
            // A second upload of the same hash overwrites the stored bytes.
            _chunks[h] = ms.ToArray();
        }
        public Task<Stream> DownloadChunkAsync(string t, string ti, string d, string df, string b, string h) => Task.FromResult<Stream>(new MemoryStream(_chunks[h]));
        /// <summary>
        /// The members from here down throw, so any call to them from the engine fails the test.
        /// </summary>
        public Task DeleteChunkAsync(string t, string ti, string d, string df, string b, string h) => throw new NotSupportedException();
        public Task<long> GetChunkSizeAsync(string t, string ti, string d, string df, string b, string h) => throw new NotSupportedException();
        public Task<bool> ChunkExistsByHashAsync(string h) => throw new NotSupportedException();
        public Task<IEnumerable<string>> ListChunksAsync(string t, string ti, string d, string df, string b) => throw new NotSupportedException();
        public Task DeleteChunksAsync(string t, string ti, string d, string df, string b, IEnumerable<string> h) => throw new NotSupportedException();
    }

    /// <summary>
    /// Each call makes a new temp folder, so no two tests share a database file.
    /// </summary>
    private static string TempDb() => Path.Combine(Directory.CreateTempSubdirectory().FullName, "agent.db");

    [Fact]
    public void Settings_secrets_are_stored_encrypted_and_read_back_equal()
    {
        var path = TempDb();
        var settings = new AppSettings { CloudSecretKey = "minio-secret-4711", MasterPassword = "Gizli-Parola-99", UserEmail = "a@b.c" };
        using (var ctx = new LocalDbContext(path))
        {
            new DatabaseService(ctx).SaveSettings(settings);
        }
        // The caller's object is usable again after the save.
        Assert.Equal("minio-secret-4711", settings.CloudSecretKey);

        // Every file in the folder is read as UTF-8, so any other file LiteDB keeps next to
        // agent.db is scanned too.
        var raw = string.Concat(Directory.GetFiles(Path.GetDirectoryName(path)!).Select(f => Encoding.UTF8.GetString(File.ReadAllBytes(f))));
        // The plain email proves the raw scan sees stored text. The two absences below therefore
        // mean the secrets were encrypted, not left out.
        Assert.Contains("a@b.c", raw);
        Assert.DoesNotContain("minio-secret-4711", raw);
        Assert.DoesNotContain("Gizli-Parola-99", raw);

        using var ctx2 = new LocalDbContext(path);
        var read = new DatabaseService(ctx2).GetSettings();
        // The secrets decrypt back to their original values, and the settings come back as record
        // 1.
        Assert.Equal(("minio-secret-4711", "Gizli-Parola-99", 1), (read.CloudSecretKey, read.MasterPassword, read.Id));
    }

    [Fact]
    public async Task Transferring_the_same_data_twice_counts_two_references_on_one_chunk()
    {
        using var ctx = new LocalDbContext(TempDb());
        var engine = new TransferEngine(new Chunker(), new MemoryChunkStorage(), ctx);
        var data = Encoding.UTF8.GetBytes("yedek içeriği");
        string hash = "";
        // The same bytes go through twice, so both passes hash to one chunk.
        for (int i = 0; i < 2; i++)
        {
            var r = await engine.TransferAsync(new MemoryStream(data), new BackupJobContext(), "t", "ti", "d", "df", "file");
            Assert.True(r.IsSuccess, r.ErrorMessage);
            hash = r.Chunks.Single().Hash;
        }
        // ChunkReferences is keyed by hash. Two transfers of one chunk must give a count of 2 on a
        // single record.
        Assert.Equal(2, ctx.ChunkReferences.FindById(hash).ReferenceCount);
    }

    [Fact]
    public void Job_state_started_then_completed_is_found_by_job_id()
    {
        using var ctx = new LocalDbContext(TempDb());
        var jobs = new JobStateManager(ctx);
        var id = Guid.NewGuid();
        jobs.SetRunning(id, "file");
        jobs.SetCompleted(id);

        var state = ctx.JobStates.FindById(id);
        // Completion must also set Progress to 100 and clear IsRunning.
        Assert.Equal((BackupJobStatus.Completed, 100, false), (state.Status, state.Progress, state.IsRunning));
    }

    [Fact]
    public void Agent_data_folder_is_made_under_a_home_that_has_no_config_folder_yet()
    {
        var home = Directory.CreateTempSubdirectory("chrono-home").FullName;
        var (oldHome, oldConfig) = (Environment.GetEnvironmentVariable("HOME"), Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"));
        Environment.SetEnvironmentVariable("HOME", home);
        // With XDG_CONFIG_HOME unset the folder is expected under HOME/.config. The temp home has
        // no .config yet, so the call has to create it.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
        try
        {
            Assert.Equal(Path.Combine(home, ".config", "EvvaTix", "BackupAgent"), LocalDbContext.GetAgentDataDirectory());
        }
        finally
        {
            // Restored in finally because environment variables are process-wide and would
            // otherwise leak into later tests.
            Environment.SetEnvironmentVariable("HOME", oldHome);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
        }
    }
}
