/*
 * Contract for CRUD on platform application categories. Create returns the new Guid, which update
 * and delete take.
 */
using EvvaTix.SaaS.Shared.DTOs.Settings;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface IPlatformApplicationCategoryService
{
    Task<List<PlatformApplicationCategoryListDto>> GetAllAsync();
    Task<PlatformApplicationCategoryDto> GetByIdAsync(Guid id);
    Task<Guid> CreateAsync(PlatformApplicationCategoryDto dto);
    Task UpdateAsync(Guid id, PlatformApplicationCategoryDto dto);
    Task DeleteAsync(Guid id);
}
