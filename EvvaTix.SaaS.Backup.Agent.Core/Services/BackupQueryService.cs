/*
 * Reads backup version records from the local database, either the whole set sorted newest first
 * or one record looked up by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services;

public class BackupQueryService
{
    private readonly LocalDbContext _db;

    public BackupQueryService(LocalDbContext db)
    {
        _db = db;
    }

    public List<BackupVersion> GetBackupVersions()
    {
        // Descending CreatedAtUtc order puts the most recent version at index zero.
        return _db.BackupVersions.FindAll().OrderByDescending(x => x.CreatedAtUtc).ToList();
    }

    public BackupVersion? GetBackupVersion(Guid id)
    {
        return _db.BackupVersions.FindById(id);
    }
}
