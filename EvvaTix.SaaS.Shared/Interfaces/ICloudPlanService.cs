/*
 * Manages cloud plans through an active-only list and an admin list, with create, update, toggle
 * and delete. It also covers analysis, price history and tenant billing info.
 */
using EvvaTix.SaaS.Shared.DTOs.Tenancy;
using EvvaTix.SaaS.Shared.Enums;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface ICloudPlanService
{
    Task<List<CloudPlanListDto>> GetActivePlansAsync();
    Task<List<CloudPlanListDto>> GetAllPlansForAdminAsync();
    Task<Guid> CreatePlanAsync(CloudPlanDto dto);
    Task UpdatePlanAsync(Guid id, CloudPlanDto dto);
    Task<bool> TogglePlanStatusAsync(Guid id);
    Task DeletePlanAsync(Guid id);
    /// <summary>
    /// Analysis takes an AnalysisEngineType from the shared enums in addition to the plan id.
    /// </summary>
    Task<CloudPlanAnalysisDto> GetPlanAnalysisAsync(Guid planId, AnalysisEngineType engineType);
    Task<List<CloudPlanPriceHistoryDto>> GetPriceHistoryAsync(Guid planId);
    Task<BillingInfoDto> GetTenantBillingInfoAsync();
}
