using LiteDB;
using EvvaTix.SaaS.Backup.Shared.Models;
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;

namespace EvvaTix.SaaS.Backup.Agent.Core.Engine;

/// <summary>
/// Manages reference counts for deduplicated chunks, bridging the LiteDB database
/// and the chunking layer.
/// </summary>
public class ChunkReferenceManager
{
    private readonly LocalDbContext _db;

    public ChunkReferenceManager(LocalDbContext db)
    {
        _db = db;
    }

    /// <summary>
    /// Records a chunk hash into the LiteDB reference bridge and increments its active reference count.
    /// If the hash is not found, it will be initialized with a reference count of 1.
    /// </summary>
    public void AddReference(string hash)
    {
        if (string.IsNullOrWhiteSpace(hash)) return;

        var existing = _db.ChunkReferences.FindOne(x => x.Hash == hash);
        if (existing == null)
        {
            _db.ChunkReferences.Insert(new ChunkReference { Hash = hash, ReferenceCount = 1 });
        }
        else
        {
            existing.ReferenceCount++;
            _db.ChunkReferences.Update(existing);
        }
    }

    /// <summary>
    /// Decrements the reference count for a specific chunk hash during snapshot pruning or file deletion.
    /// </summary>
    public void RemoveReference(string hash)
    {
        if (string.IsNullOrWhiteSpace(hash)) return;

        var existing = _db.ChunkReferences.FindOne(x => x.Hash == hash);
        // An unknown hash is ignored, and no record is created for it.
        if (existing != null)
        {
            existing.ReferenceCount--;
            // Clamping keeps a remove with no matching add from driving the count negative.
            // Removes past zero are lost, so a later add brings the count back to 1.
            if (existing.ReferenceCount < 0) existing.ReferenceCount = 0; // Failsafe
            _db.ChunkReferences.Update(existing);
        }
    }

    /// <summary>
    /// Retrieves the current reference count for a chunk hash, or 0 if it is unknown.
    /// </summary>
    public int GetReferenceCount(string hash)
    {
        var existing = _db.ChunkReferences.FindOne(x => x.Hash == hash);
        return existing?.ReferenceCount ?? 0;
    }

    /// <summary>
    /// Retrieves a flat list of all references whose running count has dropped to 0.
    /// </summary>
    public List<string> GetOrphanChunks()
    {
        // Uses <= 0 so a record stored with a negative count still counts as an orphan.
        return _db.ChunkReferences.Find(x => x.ReferenceCount <= 0).Select(x => x.Hash).ToList();
    }

    /// <summary>
    /// Wipes a chunk reference out from LiteDB completely.
    /// </summary>
    public void DeleteReference(string hash)
    {
        // LiteDB deletes by document id, and the hash is passed as that id.
        _db.ChunkReferences.Delete(new BsonValue(hash));
    }
}
