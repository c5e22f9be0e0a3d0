/*
 * Reads and maintains price entries that belong to a cloud plan.
 */
using EvvaTix.SaaS.Shared.DTOs.Tenancy;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface ICloudPlanPriceService
{
    Task<List<CloudPlanPriceListDto>> GetPricesByPlanIdAsync(Guid cloudPlanId);
    Task<CloudPlanPriceListDto> GetByIdAsync(Guid id);
    Task<List<CloudPlanPriceListDto>> GetFilteredPricesAsync(Guid? cloudPlanId, bool? isActive);
    /// <summary>
    /// CreatePriceAsync returns the new entry's Guid, and the other write methods address entries
    /// by that id.
    /// </summary>
    Task<Guid> CreatePriceAsync(CloudPlanPriceDto dto);
    Task UpdatePriceAsync(Guid id, CloudPlanPriceDto dto);
    Task DeletePriceAsync(Guid id);
    Task<bool> ToggleStatusAsync(Guid id);
}
