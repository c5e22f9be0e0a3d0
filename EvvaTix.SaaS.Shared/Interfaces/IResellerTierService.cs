/*
 * Declares asynchronous tier operations: reads by Guid, by reseller or in full, create, update and
 * delete on ResellerTierDto, and a batch create taking a ResellerTierBatchDto.
 */
using EvvaTix.SaaS.Shared.DTOs.Resellers;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface IResellerTierService
{
    Task<List<ResellerTierListDto>> GetTiersByResellerIdAsync(Guid resellerId);
    Task<ResellerTierDto> GetTierByIdAsync(Guid id);
    Task<List<ResellerTierListDto>> GetAllTiersAsync();
    Task CreateTierAsync(ResellerTierDto dto);
    Task UpdateTierAsync(Guid id, ResellerTierDto dto);
    Task DeleteTierAsync(Guid id);
    Task CreateBulkTiersAsync(ResellerTierBatchDto dto);
}
