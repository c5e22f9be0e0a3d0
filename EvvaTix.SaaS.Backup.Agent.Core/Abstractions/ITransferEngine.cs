/*
 * Contract that sends a source stream tagged with job context, tenant, device and backup category,
 * returning a transfer result.
 */
using EvvaTix.SaaS.Backup.Shared.Dtos;
using EvvaTix.SaaS.Backup.Shared.Models;
using System;
using System.Threading.Tasks;

namespace EvvaTix.SaaS.Backup.Agent.Core.Abstractions;

public interface ITransferEngine
{
    Task<TransferResult> TransferAsync(
        System.IO.Stream sourceStream,
        BackupJobContext context,
        string tenantId,
        string tenantIdentifier,
        string deviceId,
        string deviceFriendlyName,
        string backupCategory,
        IProgress<BackupProgressReport>? progress = null);
}
