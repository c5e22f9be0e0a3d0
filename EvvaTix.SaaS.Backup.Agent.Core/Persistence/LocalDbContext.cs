/*
 * Opens the agent's LiteDB file in the user's roaming application data folder and hands out typed
 * collections for jobs, versions, chunk references, file inventory, settings and history. The
 * constructor creates the folder if needed, opens the file in shared mode and then ensures the
 * indexes. Collection names appear as string literals both in EnsureIndexes and in the properties,
 * and they must match for the indexes to apply.
 */
using EvvaTix.SaaS.Backup.Shared.Models;
using LiteDB;
using System;
using System.IO;

namespace EvvaTix.SaaS.Backup.Agent.Core.Persistence
{
    public class LocalDbContext : IDisposable
    {
        private readonly LiteDatabase _db;
        private const string DefaultDbFileName = "EvvaTixAgent.db";

        /// <summary>
        /// Uses SpecialFolderOption.Create and also creates the EvvaTix\BackupAgent subfolders, so
        /// every caller, including DatabasePath and ShadowCopyPath, gets a parent directory that
        /// exists.
        /// </summary>
        public static string GetAgentDataDirectory()
        {
            // AppData\Roaming\EvvaTix\BackupAgent
            var dir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create),
                "EvvaTix",
                "BackupAgent"
            );

            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            return dir;
        }

        public LocalDbContext() : this(DefaultDbFileName) { }

        public LocalDbContext(string dbFileName)
        {
            var agentDir = GetAgentDataDirectory();
            var fullPath = Path.Combine(agentDir, dbFileName);

            // Shared mode lets more than one LiteDatabase instance or process use the same file,
            // opening and locking it per operation instead of holding it open.
            var connectionString = $"Filename={fullPath};Connection=shared";
            _db = new LiteDatabase(connectionString);

            EnsureIndexes();
        }

        public string DatabasePath => Path.Combine(GetAgentDataDirectory(), DefaultDbFileName);
        /// <summary>
        /// Only combines the path; the Shadows folder itself is not created here.
        /// </summary>
        public string ShadowCopyPath => Path.Combine(GetAgentDataDirectory(), "Shadows");

        /// <summary>
        /// Asks LiteDB to move pending log-file changes into the main data file.
        /// </summary>
        public void Checkpoint()
        {
            _db.Checkpoint();
        }

        /// <summary>
        /// EnsureIndex only creates indexes that are missing. The indexes passed true are unique,
        /// so inserting a second JobState with the same JobId, a second ChunkReference with the
        /// same Hash, or a second database or document job with the same JobName throws.
        /// </summary>
        private void EnsureIndexes()
        {
            var versions = _db.GetCollection<BackupVersion>("backup_versions");
            versions.EnsureIndex(x => x.JobId);
            versions.EnsureIndex(x => x.JobName);
            versions.EnsureIndex(x => x.TenantId);
            versions.EnsureIndex(x => x.DeviceId);
            versions.EnsureIndex(x => x.CreatedAtUtc);

            var states = _db.GetCollection<JobState>("job_states");
            states.EnsureIndex(x => x.JobId, true);
            states.EnsureIndex(x => x.Status);
            states.EnsureIndex(x => x.IsRunning);

            var chunks = _db.GetCollection<ChunkReference>("chunk_refs");
            chunks.EnsureIndex(x => x.Hash, true);
            chunks.EnsureIndex(x => x.ReferenceCount);

            var databaseJobs = _db.GetCollection<DatabaseJob>("database_jobs");
            databaseJobs.EnsureIndex(x => x.JobName, true);

            var documentJobs = _db.GetCollection<DocumentJob>("document_jobs");
            documentJobs.EnsureIndex(x => x.JobName, true);

            var passedjobs = _db.GetCollection<PassedJob>("passed_jobs");
            passedjobs.EnsureIndex(x => x.JobId);
        }

        public ILiteCollection<DatabaseJob> DatabaseJobs =>
            _db.GetCollection<DatabaseJob>("database_jobs");

        public ILiteCollection<DocumentJob> DocumentJobs =>
            _db.GetCollection<DocumentJob>("document_jobs");

        public ILiteCollection<PassedJob> PassedJobs =>
            _db.GetCollection<PassedJob>("passed_jobs");

        public ILiteCollection<FileEntry> Files =>
            _db.GetCollection<FileEntry>("file_inventory");

        public ILiteCollection<BackupVersion> BackupVersions =>
            _db.GetCollection<BackupVersion>("backup_versions");

        public ILiteCollection<JobState> JobStates =>
            _db.GetCollection<JobState>("job_states");

        public ILiteCollection<AppSettings> Settings => 
            _db.GetCollection<AppSettings>("settings");

        public ILiteCollection<ChunkReference> ChunkReferences =>
    _db.GetCollection<ChunkReference>("chunk_refs");

        public ILiteCollection<BackupJobHistory> JobHistory =>
            _db.GetCollection<BackupJobHistory>("job_history");

        public void Dispose()
        {
            _db?.Dispose();
        }
    }
}
