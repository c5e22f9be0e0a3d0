/*
 * Declares running a database backup job by id, with optional progress reports and cancellation,
 * returning a BackupResultDto.
 */
using EvvaTix.SaaS.Backup.Shared.Dtos;
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Abstractions;

public interface IBackupDatabaseManager
{
    Task<BackupResultDto> ExecuteAsync(Guid jobId, IProgress<BackupProgressReport>? progress = null, CancellationToken ct = default);
}
