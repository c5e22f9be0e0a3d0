using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Abstractions;

/// <summary>
/// Immutable version history için repository.
/// </summary>
public interface IFileVersionRepository
{
    /// <summary>
    /// Version record'u insert et (immutable mode).
    /// </summary>
    void Add(BackupVersion version);

    /// <summary>
    /// Version ID'sine göre al.
    /// </summary>
    BackupVersion? Get(Guid id);

    /// <summary>
    /// Tüm version'ları al.
    /// </summary>
    List<BackupVersion> GetAll();

    /// <summary>
    /// Metadata güncelle (soft delete, retention flag, vb).
    /// </summary>
    void Update(BackupVersion version);

    /// <summary>
    /// Version mark as deleted (soft delete).
    /// </summary>
    void SoftDelete(Guid id);

    /// <summary>
    /// Metadata physically remove.
    /// </summary>
    void HardDelete(Guid id);
}
