/*
 * Reads and maintains backup version records kept in a LiteDB collection. It lists versions by job
 * or type, searches and traces files across versions, restores files and database dumps chunk by
 * chunk, and deletes single files or whole versions. Deletion is soft, so listings skip versions
 * flagged IsDeleted. Restores fetch each chunk from IChunkStorage in offset order and check its
 * SHA-256 against the stored hash before appending it. Deletions first drop chunk references in
 * ChunkReferenceManager and persist the changed version, and only then hand orphan removal to the
 * garbage collector.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;
using EvvaTix.SaaS.Backup.Shared.Models;
using LiteDB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using EvvaTix.SaaS.Backup.Agent.Core.Engine;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services;

public class BackupVersionService
{
    private readonly LocalDbContext _db;
    private readonly IChunkStorage _storage;
    /// <summary>
    /// Chunk reference bookkeeping; each deletion path here drops references through it before
    /// calling _gc.
    /// </summary>
    private readonly ChunkReferenceManager _refs;
    private readonly IChunkGarbageCollector _gc;

    public BackupVersionService(
        LocalDbContext db,
        IChunkStorage storage,
        ChunkReferenceManager refs,
        IChunkGarbageCollector gc)
    {
        _db = db;
        _storage = storage;
        _refs = refs;
        _gc = gc;
    }

    // =========================
    // Belirli bir işe ait yedek versiyonlarını/arşiv geçmişini getir
    // =========================
    public List<BackupVersion> GetBackupVersionsByJobId(Guid jobId)
    {
        // FindAll loads the whole collection, so filtering and newest-first ordering happen in
        // memory.
        return _db.BackupVersions
            .FindAll()
            .Where(v => !v.IsDeleted && v.JobId == jobId)
            .OrderByDescending(x => x.CreatedAtUtc)
            .ToList();
    }

    // =========================
    // Dosya Yedeklerini Listele
    // =========================
    public List<BackupVersion> GetBackupVersions()
    {
        // Only BackupType "file" is listed; "database" versions are listed by
        // GetDatabaseBackupVersions.
        return _db.BackupVersions
            .FindAll()
            .Where(v => !v.IsDeleted && v.BackupType == "file")
            .OrderByDescending(x => x.CreatedAtUtc)
            .ToList();
    }

    // =========================
    // DB YEDEKLERİNİ LİSTELE
    // =========================
    public List<BackupVersion> GetDatabaseBackupVersions()
    {
        return _db.BackupVersions
            .FindAll()
            .Where(v => !v.IsDeleted && v.BackupType == "database")
            .OrderByDescending(x => x.CreatedAtUtc)
            .ToList();
    }

    // =========================
    // TÜM DOSYALAR
    // =========================
    public List<FileEntry> GetAllFiles()
    {
        // Flattens the file lists of all live versions, so a path backed up in three versions
        // appears three times.
        return _db.BackupVersions
            .FindAll()
            .Where(v => !v.IsDeleted && v.Files != null)
            .SelectMany(v => v.Files!)
            .ToList();
    }

    // =========================
    // RESTORE - FILE (STREAM CHUNK BASED & VERIFIED)
    // =========================
    public async Task DownloadFileAsync(
        string tenantId,
        string tenantIdentifier,
        string deviceId,
        string deviceFriendlyName,
        string backupType,
        FileEntry file,
        string targetPath)
    {
        // The parent folder is created first, and FileMode.Create below truncates any existing
        // file at targetPath.
        Directory.CreateDirectory(Path.GetDirectoryName(targetPath)!);

        // Writes go through a 1 MiB buffer with asynchronous sequential I/O.
        await using var output = new FileStream(
            targetPath,
            FileMode.Create,
            FileAccess.Write,
            FileShare.None,
            1048576,
            FileOptions.SequentialScan | FileOptions.Asynchronous);

        // Chunks are written back to back in ascending Offset order; Offset is used only for
        // sorting, never seeked to.
        foreach (var chunk in file.Chunks.OrderBy(x => x.Offset))
        {
            await using var source = await _storage.DownloadChunkAsync(tenantId, tenantIdentifier, deviceId, deviceFriendlyName, backupType, chunk.Hash);
            
            using (var ms = new MemoryStream())
            {
                // The whole chunk is buffered in memory so it can be hashed before any of its
                // bytes reach the output.
                await source.CopyToAsync(ms);
                byte[] chunkBytes = ms.ToArray();

                // Chunk Integrity Check
                string calculatedHash = Convert.ToHexString(SHA256.HashData(chunkBytes)).ToLower();
                // The lowercased hex digest is compared ignoring case, so stored hashes in either
                // case match. On a mismatch the exception ends the restore, and chunks already
                // written stay in the target file.
                if (!calculatedHash.Equals(chunk.Hash, StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception($"🚨 Veri bozulmuş! Chunk doğrulanamadı: {chunk.Hash}");
                }

                await output.WriteAsync(chunkBytes);
            }
        }
    }

    // =========================
    // RESTORE - DATABASE (VERIFIED)
    // =========================
    public async Task DownloadDatabaseBackupAsync(
        string tenantId,
        string tenantIdentifier,
        string deviceId,
        string deviceFriendlyName,
        BackupVersion version,
        string targetFile)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(targetFile)!);

        await using var output = new FileStream(
            targetFile,
            FileMode.Create,
            FileAccess.Write,
            FileShare.None,
            1048576,
            FileOptions.SequentialScan | FileOptions.Asynchronous);

        // Same flow as DownloadFileAsync, but chunks come from the version's own Chunks list and
        // the storage type is always "database".
        foreach (var chunk in version.Chunks.OrderBy(x => x.Offset))
        {
            await using var source = await _storage.DownloadChunkAsync(tenantId, tenantIdentifier, deviceId, deviceFriendlyName, "database", chunk.Hash);

            using (var ms = new MemoryStream())
            {
                await source.CopyToAsync(ms);
                byte[] chunkBytes = ms.ToArray();

                // Chunk Integrity Check
                string calculatedHash = Convert.ToHexString(SHA256.HashData(chunkBytes)).ToLower();
                if (!calculatedHash.Equals(chunk.Hash, StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception($"🚨 Database yedeği bozulmuş! Chunk doğrulanamadı: {chunk.Hash}");
                }

                await output.WriteAsync(chunkBytes);
            }
        }
    }

    // =========================
    // FILE DELETE
    // =========================
    public async Task DeleteFileAsync(
        string tenantId,
        string tenantIdentifier,
        string deviceId,
        string deviceFriendlyName,
        string relativePath)
    {
        // Versions are scanned in stored order, and the path is compared exactly, with case. Only
        // the first live version holding relativePath is changed before the method returns, so
        // other versions keep their copy.
        var versions = _db.BackupVersions
            .FindAll()
            .Where(v => !v.IsDeleted)
            .ToList();

        foreach (var version in versions)
        {
            var file = version.Files?.FirstOrDefault(x => x.RelativePath == relativePath);

            if (file != null)
            {
                foreach (var chunk in file.Chunks)
                {
                    // One reference is dropped per chunk entry, so a hash repeated within the file
                    // is released once for each occurrence.
                    _refs.RemoveReference(chunk.Hash);
                }

                version.Files.Remove(file);

                // The version is persisted before the sweep. Cleanup under type "file" removes
                // every chunk reported as orphaned, not only this file's.
                _db.BackupVersions.Update(version);

                await _gc.CleanupAsync(tenantId, tenantIdentifier, deviceId, deviceFriendlyName, "file");

                return;
            }
        }
    }

    // =========================
    // VERSION DELETE
    // =========================
    public async Task DeleteBackupVersionAsync(
        Guid versionId,
        string tenantId,
        string tenantIdentifier,
        string deviceId,
        string deviceFriendlyName)
    {
        var version = _db.BackupVersions.FindById(versionId);

        // An unknown id is ignored silently, and so is an already deleted version, whose
        // references were dropped when it was deleted.
        if (version == null || version.IsDeleted)
            return;

        // The version's own Chunks (a dump) are released, and the chunks of its Files entries, each
        // file's hashes once as its transfer added them.
        foreach (var chunk in version.Chunks.Concat((version.Files ?? new()).SelectMany(f => f.Chunks.DistinctBy(c => c.Hash))))
        {
            _refs.RemoveReference(chunk.Hash);
        }

        // The record stays in the collection with IsDeleted set, which every query in this class
        // filters out.
        version.IsDeleted = true;

        _db.BackupVersions.Update(version);

        // The single-item list only tells RunAsync that there is something to sweep.
        await _gc.RunAsync(new List<BackupVersion> { version }, tenantId, tenantIdentifier, deviceId, deviceFriendlyName, version.BackupType);
    }

    // =========================
    // SEARCH FILES
    // =========================
    public IEnumerable<(BackupVersion Version, FileEntry File)> SearchFiles(string term)
    {
        // The method is an iterator, so nothing runs until the caller enumerates, and a blank term
        // yields no results.
        if (string.IsNullOrWhiteSpace(term))
            yield break;

        term = term.Trim();

        // Find applies the filter inside LiteDB; Files is still checked again for each version
        // below.
        var versions = _db.BackupVersions.Find(
            v => !v.IsDeleted && v.Files != null);

        foreach (var version in versions)
        {
            if (version.Files == null)
                continue;

            foreach (var file in version.Files)
            {
                if (string.IsNullOrWhiteSpace(file.RelativePath))
                    continue;

                // This is a case-insensitive substring match: the term "report" matches
                // "Docs\Q1-Report.xlsx".
                if (file.RelativePath.Contains(term, StringComparison.OrdinalIgnoreCase))
                {
                    yield return (version, file);
                }
            }
        }
    }

    // =========================
    // FILE HISTORY
    // =========================
    public List<BackupVersion> GetFileTimeline(string relativePath)
    {
        try
        {
            // The query runs before the path check, so an empty path still reads the collection.
            var all = _db.BackupVersions.Find(v => !v.IsDeleted && v.BackupType == "file").ToList();
            
            if (string.IsNullOrEmpty(relativePath))
                return new List<BackupVersion>();

            // Forward slashes become backslashes on both sides, so "docs/a.txt" matches a stored
            // "Docs\a.txt" ignoring case.
            string normalizedSearchPath = relativePath.Replace("/", "\\").Trim();

            return all
                .Where(v => v.Files != null && v.Files.Any(f => f.RelativePath != null && f.RelativePath.Replace("/", "\\").Trim().Equals(normalizedSearchPath, StringComparison.OrdinalIgnoreCase)))
                .OrderByDescending(v => v.CreatedAtUtc)
                .ToList();
        }
        catch (Exception)
        {
            // Any failure in the query or the comparison yields an empty timeline instead of an
            // exception.
            return new List<BackupVersion>();
        }
    }

    // =========================
    // DATABASE TIMELINE
    // =========================
    public List<BackupVersion> GetDatabaseTimeline(Guid jobId)
    {
        // Filtered inside LiteDB to one job's live database versions, newest first.
        return _db.BackupVersions
            .Find(v => !v.IsDeleted && v.BackupType == "database" && v.JobId == jobId)
            .OrderByDescending(v => v.CreatedAtUtc)
            .ToList();
    }
}
