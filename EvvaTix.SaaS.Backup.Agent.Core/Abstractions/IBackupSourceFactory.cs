/*
 * Declares choosing the IBackupSource that serves a given DatabaseJob.
 */
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Abstractions;

public interface IBackupSourceFactory
{
    IBackupSource Create(DatabaseJob job);
}
