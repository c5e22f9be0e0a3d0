/*
 * Uploads the agent's own local database to the cloud when it has changed since the last
 * successful upload. A lock lets only one sync run at a time. The live file is checkpointed,
 * hashed and compared with the hash saved in settings, then copied to a shadow file that is
 * streamed through the transfer engine. Only a successful transfer stores the new hash, so a
 * failed run leaves the next call to try again. Deleting the shadow file is attempted on every
 * exit from the try.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Helpers;
using EvvaTix.SaaS.Backup.Agent.Core.Models;
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services
{
    public class AgentDbSyncService : IAgentDbSyncService
    {
        private readonly LocalDbContext _context;
        private readonly ITransferEngine _transferEngine;
        private readonly DatabaseService _databaseService;
        private readonly SemaphoreSlim _syncLock = new(1, 1);

        public AgentDbSyncService(LocalDbContext context, ITransferEngine transferEngine, DatabaseService databaseService)
        {
            _context = context;
            _transferEngine = transferEngine;
            _databaseService = databaseService;
        }

        public async Task<AgentSyncResult> SyncToCloudAsync(bool force = false, CancellationToken ct = default)
        {
            // Waits up to 500 ms for the lock and returns a failure result if another sync still
            // holds it. This return is outside the try, so the lock is not released here.
            if (!await _syncLock.WaitAsync(millisecondsTimeout: 500, cancellationToken: ct))
            {
                return new AgentSyncResult(IsSuccess: false, Message: "Senkronizasyon işlemi halihazırda devam ediyor.");
            }

            string shadowPath = string.Empty;
            try
            {
                AppSettings options = _databaseService.GetSettings();
                string sourceDbPath = _context.DatabasePath;

                if (!File.Exists(sourceDbPath))
                {
                    return new AgentSyncResult(IsSuccess: false, Message: "Kaynak veritabanı bulunamadı.");
                }

                // Called before hashing and copying, so both work on the file as it stands after
                // the checkpoint.
                _context.Checkpoint();

                string currentHash = FileSecurityHelper.CalculateMd5(sourceDbPath);

                // Unchanged content is reported as success without any transfer, unless force is
                // set.
                if (!force && currentHash == options.LastConfigHash)
                {
                    return new AgentSyncResult(IsSuccess: true, Message: "Veritabanı zaten güncel.", Hash: currentHash);
                }

                // Without a configured folder the shadow copies go to the context's default.
                string shadowDir = string.IsNullOrEmpty(options.ShadowCopyPath) ? _context.ShadowCopyPath : options.ShadowCopyPath;
                if (!Directory.Exists(shadowDir))
                {
                    Directory.CreateDirectory(shadowDir);
                }

                // The name has minute resolution, so a second sync within the same minute reuses
                // it, which the overwrite flag allows.
                shadowPath = Path.Combine(shadowDir, $"agent_db_sync_{DateTime.UtcNow:yyyyMMdd_HHmm}.tmp");
                File.Copy(sourceDbPath, shadowPath, overwrite: true);

                // Each sync gets a fresh job id. The file is sent unchunked, compressed and
                // encrypted with the master password from settings.
                BackupJobContext transferContext = new BackupJobContext { JobId = Guid.NewGuid(), IsChunkingEnabled = false, UseCompression = true, EncryptBeforeTransfer = true, EncryptionKey = options.MasterPassword, CancellationToken = ct };

                using (FileStream fileStream = new FileStream(shadowPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    EvvaTix.SaaS.Backup.Shared.Dtos.TransferResult result = await _transferEngine.TransferAsync(fileStream, transferContext, options.TenantId, options.TenantIdentifier, options.DeviceId, options.DeviceFriendlyName, "agent_internal_db", null);

                    if (result.IsSuccess)
                    {
                        options.LastConfigHash = currentHash;
                        _databaseService.SaveSettings(options);
                        return new AgentSyncResult(IsSuccess: true, Message: "Ayar yedeği buluta mühürlendi.", Hash: currentHash);
                    }

                    return new AgentSyncResult(IsSuccess: false, Message: "Transfer hatası: " + result.ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                // Failures, including those from the copy or the transfer, come back as a failed
                // result instead of an exception.
                return new AgentSyncResult(IsSuccess: false, Message: "Senkronizasyon sırasında hata oluştu: " + ex.Message);
            }
            finally
            {
                if (!string.IsNullOrEmpty(shadowPath) && File.Exists(shadowPath))
                {
                    try { File.Delete(shadowPath); } catch { }
                }
                _syncLock.Release();
            }
        }
    }
}
