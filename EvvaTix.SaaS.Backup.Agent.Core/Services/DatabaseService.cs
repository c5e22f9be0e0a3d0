/*
 * Wraps the LiteDB collections of a LocalDbContext with the reads and writes the agent needs for
 * settings, job definitions, backup versions and job states. Settings are kept as a single record
 * with Id 1. That record goes through PrepareForSave before it is stored and through PrepareForUse
 * after it is loaded or saved. Job and version queries read through the context collections and
 * filter or sort in LINQ, returning materialized lists rather than open cursors. The database and
 * document variants of the version queries read the same BackupVersions collection and differ only
 * in name.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;
using EvvaTix.SaaS.Backup.Shared.Abstractions;
using EvvaTix.SaaS.Backup.Shared.Models;
using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services;

public class DatabaseService
{
    private readonly LocalDbContext _context;

    public DatabaseService(LocalDbContext context)
    {
        _context = context;
    }

    public void SaveSettings(AppSettings settings)
    {
        // A null argument is ignored silently: nothing is written and no exception is thrown.
        if (settings == null) return;
        // Forcing Id 1 makes every save overwrite the one settings record, so GetSettings can
        // always find it by that key.
        settings.Id = 1;
        settings.PrepareForSave();
        _context.Settings.Upsert(settings);
        // Puts the caller's object back into its in-use form after its stored form was written,
        // since the same instance stays in use after saving.
        settings.PrepareForUse();
    }

    public AppSettings GetSettings()
    {
        var settings = _context.Settings.FindById(1);
        if (settings != null)
        {
            settings.PrepareForUse();
            return settings;
        }
        // When nothing has been saved yet, a fresh default object with Id 1 is returned but not
        // stored; it reaches the database only once passed to SaveSettings.
        return new AppSettings { Id = 1 };
    }

    public void UpdateSettings(AppSettings settings)
    {
        SaveSettings(settings);
    }

    public List<DatabaseJob> GetDatabaseJobs() => _context.DatabaseJobs.FindAll().ToList();
    public List<DocumentJob> GetDocumentJobs() => _context.DocumentJobs.FindAll().ToList();
    public List<ISchedulableJob> GetAllActiveJobs()
    {
        // Disabled jobs are filtered out after FindAll, and both kinds are cast to ISchedulableJob
        // so the caller gets one mixed list with database jobs first.
        var dbJobs = _context.DatabaseJobs.FindAll().Where(x => x.IsEnabled).Cast<ISchedulableJob>();
        var docJobs = _context.DocumentJobs.FindAll().Where(x => x.IsEnabled).Cast<ISchedulableJob>();
        return dbJobs.Concat(docJobs).ToList();
    }

    public List<PassedJob> GetPassedJobs() => _context.PassedJobs.FindAll().ToList();
    public DatabaseJob? GetDatabaseJobById(Guid jobId) => _context.DatabaseJobs.FindById(jobId);
    public DocumentJob? GetDocumentJobById(Guid jobId) => _context.DocumentJobs.FindById(jobId);
    public void SaveDatabaseJob(DatabaseJob job) => _context.DatabaseJobs.Upsert(job);
    public void SaveDocumentJob(DocumentJob job) => _context.DocumentJobs.Upsert(job);
    public void DeleteDatabaseJob(Guid id) => _context.DatabaseJobs.Delete(id);
    public void DeleteDocumentJob(Guid id) => _context.DocumentJobs.Delete(id);
    public BackupVersion? GetDatabaseLatestVersionByJobId(Guid jobId)
    {
        try
        {
            // Only successful versions count, and sorting by CreatedAtUtc descending puts the
            // newest first. Any exception during the query is swallowed and returned as null, the
            // same as having no version.
            return _context.BackupVersions
                .Find(v => v.JobId == jobId && v.IsSuccessful)
                .OrderByDescending(v => v.CreatedAtUtc)
                .FirstOrDefault();
        }
        catch
        {
            return null;
        }
    }

    public BackupVersion? GetDatabaseBackupVersionById(Guid versionId)
    {
        return _context.BackupVersions.FindById(versionId);
    }

    public List<BackupVersion> GetDatabaseBackupHistory(Guid jobId)
    {
        return _context.BackupVersions
            .Find(v => v.JobId == jobId)
            .OrderByDescending(v => v.CreatedAtUtc)
            .ToList();
    }

    public BackupVersion? GetDocumentLatestVersionByJobId(Guid jobId)
    {
        try
        {
            // Same query as GetDatabaseLatestVersionByJobId on the same collection; only the job
            // id decides which versions match.
            return _context.BackupVersions
                .Find(v => v.JobId == jobId && v.IsSuccessful)
                .OrderByDescending(v => v.CreatedAtUtc)
                .FirstOrDefault();
        }
        catch
        {
            return null;
        }
    }

    public void UpsertJob(DatabaseJob job)
    {
        _context.DatabaseJobs.Upsert(job);
    }

    public void UpsertDocumentJob(DocumentJob job)
    {
        _context.DocumentJobs.Upsert(job);
    }

    public long GetTotalBackupSize()
    {
        // Adds up TotalOriginalSize over successful versions of all jobs; failed versions are left
        // out, and an empty collection gives 0.
        return _context.BackupVersions.Find(v => v.IsSuccessful)
            .Sum(v => v.TotalOriginalSize);
    }

    /// <summary>
    /// Keeps the newest keepCount versions of the job and deletes the rest, failed ones included.
    /// With 7 versions and keepCount 5, the two oldest are removed; keepCount 0 deletes every
    /// version.
    /// </summary>
    public void DeleteOldVersions(Guid jobId, int keepCount)
    {
        // Skip with a negative keepCount behaves like 0 and deletes every version. ToList
        // materializes the list first, so the deletes in the loop do not run against the
        // still-open query.
        var toDelete = _context.BackupVersions
            .Find(v => v.JobId == jobId)
            .OrderByDescending(v => v.CreatedAtUtc)
            .Skip(keepCount)
            .ToList();

        foreach (var v in toDelete)
        {
            _context.BackupVersions.Delete(v.Id);
        }
    }

    public BackupVersion? GetDocumentBackupVersionById(Guid versionId)
    {
        return _context.BackupVersions.FindById(versionId);
    }

    public List<BackupVersion> GetDocumentBackupHistory(Guid jobId)
    {
        return _context.BackupVersions
            .Find(v => v.JobId == jobId)
            .OrderByDescending(v => v.CreatedAtUtc)
            .ToList();
    }

    // Job state methods
    public List<JobState> GetAllJobStates()
    {
        return _context.JobStates.FindAll().ToList();
    }

    public void UpsertJobState(JobState state)
    {
        _context.JobStates.Upsert(state);
    }
}
