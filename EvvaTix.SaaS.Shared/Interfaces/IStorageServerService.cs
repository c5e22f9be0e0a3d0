/*
 * Declares asynchronous management of storage server records: listing, nullable lookup by Guid,
 * creation that returns a Guid and takes an isSaaSServer flag, update, AnalysisEngineType-based
 * analysis, connection checks, and url or name uniqueness checks.
 */
using EvvaTix.SaaS.Shared.DTOs.Settings;
using EvvaTix.SaaS.Shared.Enums;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface IStorageServerService
{
    Task<List<StorageServerListDto>> GetAllAsync();
    Task<StorageServerListDto?> GetByIdAsync(Guid id);
    Task<Guid> CreateAsync(StorageServerDto dto, bool isSaaSServer);
    Task UpdateAsync(Guid id, StorageServerDto dto);
    /// <summary>
    /// Both bucket flags default to false. The result pairs a success flag with a message.
    /// </summary>
    Task<(bool Success, string Message)> DeleteAsync(Guid id, bool clearEmptyBuckets = false, bool purgeFullBuckets = false);
    Task<StorageServerAnalysisDto?> GetStorageAnalysisAsync(Guid id, AnalysisEngineType engineType);
    Task<bool> CheckConnectionAsync(Guid id);
    Task<bool> IsUrlTakenAsync(string serverUrl);
    Task<bool> IsNameTakenAsync(string name);
}
