/*
 * Reads backup metadata from the local database to browse backed-up files as folders, restores one
 * file from its stored chunks, and removes a file entry from a version. Browsing walks the file
 * list of every non-deleted version. A path present in several versions therefore shows once per
 * version as a file but only once as a folder. Restoring sets the target file's length, skips
 * chunks already correct on disk, then downloads, hash-checks and writes the rest in parallel at
 * their offsets.
 */
using System.Security.Cryptography;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services;

public class StorageExplorerFileService
{
    private readonly LocalDbContext _db;
    private readonly IChunkStorage _storage;

    public StorageExplorerFileService(LocalDbContext db, IChunkStorage storage)
    {
        _db = db;
        _storage = storage;
    }

    public IEnumerable<DocumentJob> GetDocumentJobs()
    {
        // Returns only enabled jobs, in descending name order.
        return _db.DocumentJobs
            .Find(v => v.IsEnabled)
            .OrderByDescending(v => v.JobName);
    }
    
    public IEnumerable<string> GetRootFolders()
    {
        var versions = _db.BackupVersions
            .Find(v => !v.IsDeleted && v.Files != null);

        var folders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var version in versions)
        {
            foreach (var file in version.Files)
            {
                // The root is the text before the first slash or backslash, and a path with no
                // separator is its own root; names that differ only in case are merged.
                var rootName = file.RelativePath.Split('/', '\\')[0];
                folders.Add(rootName);
            }
        }
        return folders.OrderBy(x => x);
    }

    public IEnumerable<StorageNode> GetFolder(string path)
    {
        var folders = new Dictionary<string, StorageNode>();
        var versions = _db.BackupVersions
            .Find(v => !v.IsDeleted && v.Files != null);
        foreach (var version in versions)
        {
            foreach (var file in version.Files)
            {
                // An empty path matches every file, which lists the top level.
                if (!file.RelativePath.StartsWith(path))
                    continue;
                // Rejects prefix matches that stop in the middle of a name: for path 'docs',
                // 'docs2/a.txt' is skipped, while 'docs/a.txt' passes because the next character
                // is a separator.
                if (path.Length > 0 &&
                    file.RelativePath.Length > path.Length &&
                    path[^1] is not ('/' or '\\') &&
                    file.RelativePath[path.Length] is not ('/' or '\\'))
                    continue;
                // Leading separators are trimmed, so 'docs/a.txt' under 'docs' becomes 'a.txt'; an
                // exact match on the path leaves nothing and is skipped.
                var relative = file.RelativePath.Substring(path.Length)
                    .TrimStart('\\', '/');
                if (string.IsNullOrWhiteSpace(relative))
                    continue;
                var parts = relative.Split('/', '\\');
                // One segment means a direct child file, which is yielded with its version id so
                // it can be downloaded; more segments mean a subfolder.
                if (parts.Length == 1)
                {
                    yield return new StorageNode
                    {
                        Name = parts[0],
                        FullPath = file.RelativePath,
                        File = file,
                        VersionId = version.Id,
                        Size = file.Size,
                        IsFolder = false
                    };
                    continue;
                }
                var folderName = parts[0];
                // The dictionary makes each subfolder name appear once per call, however many
                // files or versions sit under it.
                if (!folders.ContainsKey(folderName))
                {
                    var folder = new StorageNode
                    {
                        Name = folderName,
                        FullPath = Path.Combine(path, folderName),
                        IsFolder = true,
                        HasChildren = true
                    };
                    folders[folderName] = folder;
                    yield return folder;
                }
            }
        }
    }
    public async Task DownloadFileAsync(
    string tenantId,
    string tenantIdentifier,
    string deviceId,
    string deviceFriendlyName,
    FileEntry entry,
    string targetPath,
    IProgress<long>? progress = null,
    CancellationToken ct = default)
    {
        // An entry with no chunks throws before the target folder or file is touched.
        if (entry.Chunks == null ||
            !entry.Chunks.Any())
            throw new Exception("No chunks");

        Directory.CreateDirectory(Path.GetDirectoryName(targetPath)!);

        // The restored length is the sum of the chunk sizes: for example, chunks of 4 MB and 1 MB
        // give a 5 MB target.
        var totalSize = entry.Chunks.Sum(c => c.Size);

        long written = 0;

        // RESUME SUPPORT
        long existing = 0;

        // Resume counts the bytes already on disk. A chunk that ends within that length is skipped
        // only when the bytes at its offset already hash to it.
        if (File.Exists(targetPath))
            existing = new FileInfo(targetPath).Length;
   
        // OpenOrCreate keeps the existing bytes so that a resume only adds the chunks that are
        // still missing; the length is set to the backed-up size, so no longer file's tail stays.
        await using var fs = new FileStream(
           targetPath,
           FileMode.OpenOrCreate,
           FileAccess.ReadWrite,
           FileShare.None,
           1024 * 1024,
           FileOptions.Asynchronous | FileOptions.RandomAccess);
        fs.SetLength(totalSize);

        // ToList runs the filter here, one chunk at a time, before any parallel write starts;
        // IsChunkOnDisk is called only for chunks that end within the existing length.
        var orderedChunks = entry.Chunks
            .OrderBy(c => c.Offset)
            .Where(c => c.Offset + c.Size > existing || !IsChunkOnDisk(fs, c))
            .ToList();

        // Progress starts at the size of the skipped chunks. For example, 10 MB of them plus a
        // 4 MB chunk reports 14 MB.
        written = totalSize - orderedChunks.Sum(c => c.Size);

        // At most four chunks download at once; each chunk task waits on the semaphore before
        // fetching.
        var semaphore = new SemaphoreSlim(4);

        var tasks = orderedChunks.Select(async chunk =>
        {
            await semaphore.WaitAsync(ct);

            try
            {
                ct.ThrowIfCancellationRequested();

                // RETRY + VERIFY
                int retry = 3;

                // Each chunk gets three attempts, 300 ms apart, and a failed download, copy or
                // hash check each uses one attempt.
                while (retry-- > 0)
                {
                    try
                    {
                        await using var chunkStream =
                            await _storage.DownloadChunkAsync(
                                tenantId,
                                tenantIdentifier,
                                deviceId,
                                deviceFriendlyName,
                                "file",
                                chunk.Hash);

                        // The whole chunk is held in memory so it can be hashed before any byte
                        // reaches the file.
                        using var ms =
                            new MemoryStream();

                        await chunkStream.CopyToAsync(
                            ms,
                            1024 * 1024,
                            ct);

                        byte[] bytes =
                            ms.ToArray();

                        using var sha =
                            SHA256.Create();

                        // The SHA-256 of the received bytes, as hex, must match the chunk's hash
                        // regardless of letter case.
                        var hash = Convert.ToHexString(
                            sha.ComputeHash(bytes))
                            .ToLower();

                        if (hash !=
                            chunk.Hash.ToLower())
                        {
                            throw new Exception(
                                "Chunk hash mismatch");
                        }

                        // WRITE AT OFFSET
                        lock (fs)
                        {
                            // Seek and Write run under a lock on the stream because they share one
                            // position; without it, two tasks could write at each other's offsets.
                            fs.Seek(
                                chunk.Offset,
                                SeekOrigin.Begin);

                            fs.Write(
                                bytes,
                                0,
                                bytes.Length);
                        }

                        // Interlocked keeps the shared byte count exact while several tasks add to
                        // it.
                        Interlocked.Add(
                            ref written,
                            bytes.Length);

                        progress?.Report(written);

                        return;
                    }
                    catch (Exception ex)
                    {
                        // After the third failure the last error is wrapped with the chunk hash,
                        // which fails Task.WhenAll and so the whole restore.
                        if (retry == 0)
                            throw new Exception(
                                "Missing chunk: " +
                                chunk.Hash,
                                ex);

                        await Task.Delay(300, ct);
                    }
                }
            }
            finally
            {
                // The release sits in finally, so a failed or cancelled chunk still frees its
                // slot; it runs only after WaitAsync has acquired one.
                semaphore.Release();
            }
        });

        // If a chunk fails, the file keeps its full length with unwritten ranges, and a later call
        // checks every chunk by hash, which resumes the restore.
        await Task.WhenAll(tasks);
    }
    /// <summary>
    /// True when the bytes at the chunk's offset in fs already hash to the chunk, so a resumed
    /// restore need not fetch it again.
    /// </summary>
    internal static bool IsChunkOnDisk(FileStream fs, ChunkDescriptor chunk)
    {
        // The whole chunk is read into memory and hashed; ReadExactly throws if fewer bytes remain
        // than the chunk size.
        var bytes = new byte[chunk.Size];
        fs.Seek(chunk.Offset, SeekOrigin.Begin);
        fs.ReadExactly(bytes);
        return Convert.ToHexString(SHA256.HashData(bytes)).Equals(chunk.Hash, StringComparison.OrdinalIgnoreCase);
    }

    public async Task DeleteFileAsync(
        BackupVersion version,
        FileEntry file)
    {
        // The version is reloaded by id so the removal applies to the stored record rather than
        // the passed object; a version that can't be found is ignored.
        var freshVersion =
            _db.BackupVersions.FindById(version.Id);

        if (freshVersion == null)
            return;

        // Every entry with the same relative path is removed; only the database record changes,
        // and no chunk storage call is made.
        freshVersion.Files.RemoveAll(f =>
            f.RelativePath == file.RelativePath);

        _db.BackupVersions.Update(freshVersion);
    }
}
