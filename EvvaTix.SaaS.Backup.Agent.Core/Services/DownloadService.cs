/*
 * Rebuilds backed-up files and database backups on local disk from chunks held in an
 * IChunkStorage. Both methods create the target folder when needed and open the target with
 * FileMode.Create, so an existing file is truncated. They then fetch each chunk by hash in
 * ascending Offset order and append its stream to the output. File chunks are requested under the
 * "file" category using the caller's tenant and device values. Database chunks are requested under
 * "database" using the values carried by the BackupVersion.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Shared.Models;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services;

public class DownloadService
{
    private readonly IChunkStorage _storage;

    public DownloadService(IChunkStorage storage)
    {
        _storage = storage;
    }

    public async Task DownloadFileAsync(
        string tenantId,
        string tenantIdentifier,
        string deviceId,
        string deviceFriendlyName,
        FileEntry file,
        string targetPath,
        CancellationToken ct = default)
    {
        if (file == null) throw new ArgumentNullException(nameof(file));
        if (string.IsNullOrWhiteSpace(targetPath)) throw new ArgumentException("Target path boş.");

        string? dir = Path.GetDirectoryName(targetPath);
        // A bare file name gives an empty directory part, so no folder is created and the file is
        // written relative to the working directory.
        if (!string.IsNullOrWhiteSpace(dir) && !Directory.Exists(dir))
            Directory.CreateDirectory(dir);

        await using var output = new FileStream(
            targetPath,
            FileMode.Create,
            FileAccess.Write,
            FileShare.None,
            1024 * 1024,
            FileOptions.SequentialScan | FileOptions.Asynchronous
        );

        // Offsets only set the order: chunks are appended back to back without seeking, and an
        // empty chunk list yields an empty file.
        foreach (var ch in file.Chunks.OrderBy(x => x.Offset))
        {
            // Cancellation is checked before each chunk and inside CopyToAsync; a cancelled or
            // failed run leaves the partly written file at targetPath.
            ct.ThrowIfCancellationRequested();

            await using var input = await _storage.DownloadChunkAsync(
                tenantId,
                tenantIdentifier,
                deviceId,
                deviceFriendlyName,
                "file",
                ch.Hash
            );

            await input.CopyToAsync(output, ct);
        }

        await output.FlushAsync(ct);
    }

    public async Task DownloadDatabaseAsync(
        BackupVersion version,
        string targetFile,
        CancellationToken ct = default)
    {
        if (version == null) throw new ArgumentNullException(nameof(version));
        if (string.IsNullOrWhiteSpace(targetFile)) throw new ArgumentException("Target file boş.");

        string? dir = Path.GetDirectoryName(targetFile);
        if (!string.IsNullOrWhiteSpace(dir) && !Directory.Exists(dir))
            Directory.CreateDirectory(dir);

        await using var output = new FileStream(
            targetFile,
            FileMode.Create,
            FileAccess.Write,
            FileShare.None,
            1024 * 1024,
            FileOptions.SequentialScan | FileOptions.Asynchronous
        );

        // Tenant and device identity come from the version record itself rather than from
        // parameters, so the version alone is enough to locate its chunks.
        foreach (var ch in version.Chunks.OrderBy(x => x.Offset))
        {
            ct.ThrowIfCancellationRequested();

            await using var input = await _storage.DownloadChunkAsync(
                version.TenantId,
                version.TenantIdentifier,
                version.DeviceId,
                version.DeviceFriendlyName,
                "database",
                ch.Hash
            );

            await input.CopyToAsync(output, ct);
        }

        await output.FlushAsync(ct);
    }
}
