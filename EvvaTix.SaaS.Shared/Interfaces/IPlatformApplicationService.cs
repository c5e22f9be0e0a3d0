/*
 * Contract for CRUD on platform applications, returning list DTOs for listing and full DTOs by id.
 */
using EvvaTix.SaaS.Shared.DTOs.Settings;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface IPlatformApplicationService
{
    Task<List<PlatformApplicationListDto>> GetAllAsync();
    Task<PlatformApplicationDto> GetByIdAsync(Guid id);
    Task<Guid> CreateAsync(PlatformApplicationDto dto);
    Task UpdateAsync(Guid id, PlatformApplicationDto dto);
    Task DeleteAsync(Guid id);
}
