/*
 * Stores backup version records in the LiteDB backup_versions collection exposed by
 * LocalDbContext, with plain insert, lookup by id, update, and two kinds of delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Shared.Models;
using LiteDB;

namespace EvvaTix.SaaS.Backup.Agent.Core.Persistence
{
    public class FileVersionRepository : IFileVersionRepository
    {
        private readonly LocalDbContext _dbContext;
        private readonly ILiteCollection<BackupVersion> _collection;

        public FileVersionRepository(LocalDbContext dbContext)
        {
            _dbContext = dbContext;
            _collection = _dbContext.BackupVersions;
        }

        public void Add(BackupVersion version)
        {
            _collection.Insert(version);
        }

        public BackupVersion? Get(Guid id)
        {
            return _collection.FindById(id);
        }

        public List<BackupVersion> GetAll()
        {
            return _collection.FindAll().ToList();
        }

        /// <summary>
        /// The boolean result of Update is discarded, so a version whose id is not stored is
        /// silently not written.
        /// </summary>
        public void Update(BackupVersion version)
        {
            _collection.Update(version);
        }

        /// <summary>
        /// Sets IsDeleted and writes the record back instead of removing it. An unknown id is
        /// ignored, and GetAll still returns marked records because it applies no filter.
        /// </summary>
        public void SoftDelete(Guid id)
        {
            var v = Get(id);
            if (v == null) return;
            v.IsDeleted = true;
            Update(v);
        }

        public void HardDelete(Guid id)
        {
            _collection.Delete(id);
        }
    }
}
