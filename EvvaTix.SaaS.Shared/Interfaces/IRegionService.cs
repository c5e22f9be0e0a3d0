/*
 * Contract for region CRUD, where GetByIdAsync returns a nullable list DTO rather than the full
 * RegionDto.
 */
using EvvaTix.SaaS.Shared.DTOs.Settings;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface IRegionService
{
    Task<List<RegionListDto>> GetAllAsync();
    Task<RegionListDto?> GetByIdAsync(Guid id);
    Task<Guid> CreateAsync(RegionDto dto);
    Task UpdateAsync(Guid id, RegionDto dto);
    Task DeleteAsync(Guid id);
}
