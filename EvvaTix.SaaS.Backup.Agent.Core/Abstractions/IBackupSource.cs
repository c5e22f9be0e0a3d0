/*
 * Declares producing a backup from a BackupJobContext and returning a list of strings.
 */
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Abstractions;

public interface IBackupSource
{
    Task<List<string>> CreateBackupAsync(BackupJobContext context);
}
