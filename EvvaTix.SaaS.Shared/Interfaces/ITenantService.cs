/*
 * Declares asynchronous tenant operations that span registration, CRUD, billing, analysis, users,
 * agents and lookups. Some results are wrapped in ApiResultDto, while others are bare values or
 * nullable DTOs, so callers handle each shape separately.
 */
using EvvaTix.SaaS.Shared.DTOs.Identities;
using EvvaTix.SaaS.Shared.DTOs.Tenancy;
using EvvaTix.SaaS.Shared.Enums;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface ITenantService
{
    Task<List<TenantListDto>> GetAllAsync();
    Task<TenantDto> GetTenantByIdAsync(Guid id);
    Task<ApiResultDto<RegisterTenantResponseDto>> RegisterAsync(RegisterTenantRequestDto request);
    /// <summary>
    /// The result is nullable, so callers must handle a null TenantDto.
    /// </summary>
    Task<TenantDto?> GetCurrentTenantAsync();
    Task<Guid> CreateTenantAsync(TenantDto dto);
    Task UpdateTenantAsync(TenantDto dto);
    Task<bool> IsTaxNumberUniqueAsync(string taxNumber);
    Task<bool> ToggleTenantStatusAsync(Guid tenantId);
    Task<bool> DeleteTenantAsync(Guid tenantId);
    /// <summary>
    /// Takes the email and the OTP code as strings and wraps the bool outcome in ApiResultDto.
    /// </summary>
    Task<ApiResultDto<bool>> ConfirmOtpAsync(string email, string otpCode);
    Task<bool> HasActiveSubscriptionAsync(Guid tenantId);
    /// <summary>
    /// This overload takes no tenant Guid, unlike the one above it.
    /// </summary>
    Task<bool> HasActiveSubscriptionAsync();
    Task UpdateBillingInfoAsync(Guid tenantId, BillingInfoDto dto);
    Task<BillingInfoDto?> GetBillingInfoAsync(Guid tenantId);
    Task<TenantAnalysisDto?> GetTenantAnalysisAsync(Guid tenantId, AnalysisEngineType engineType);
    Task<List<TenantUserListDto>> GetUsersByTenantIdAsync(Guid tenantId);
    Task<AgentRegisterResponseDto> RegisterAgentAsync(AgentRegisterRequestDto request);
    Task<List<TenantLookupDto>> GetTenantLookupAsync();
}
