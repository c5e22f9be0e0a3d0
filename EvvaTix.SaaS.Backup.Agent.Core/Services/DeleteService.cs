/*
 * Removes backup data from local storage. Whole versions are only flagged as deleted, while a
 * single file is taken out of its version's file list. Neither method changes chunk reference
 * counts; DedupReferenceValidator recomputes those from the versions that are not deleted.
 */
using System;
using System.Linq;
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services
{
    public class DeleteService
    {
        private readonly LocalDbContext _db;

        public DeleteService(LocalDbContext db)
        {
            _db = db;
        }

        public void DeleteBackupVersion(Guid versionId)
        {
            var version = _db.BackupVersions.FindById(versionId);
            // An unknown version id is silently ignored.
            if (version == null)
            {
                return;
            }

            // The record stays in storage; this flag is what excludes it from reference recounts.
            version.IsDeleted = true;
            _db.BackupVersions.Update(version);
        }

        public void DeleteFile(Guid versionId, string relativePath)
        {
            var version = _db.BackupVersions.FindById(versionId);
            if (version == null)
            {
                return;
            }

            // The path must match exactly, and only the first matching entry is removed.
            var file = version.Files.FirstOrDefault(x => x.RelativePath == relativePath);
            if (file != null)
            {
                version.Files.Remove(file);
                _db.BackupVersions.Update(version);
            }
        }
    }
}
