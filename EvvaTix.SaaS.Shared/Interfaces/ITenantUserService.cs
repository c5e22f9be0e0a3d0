/*
 * Declares asynchronous tenant-user operations that match the reseller-user contract member for
 * member, scoped by tenant instead of reseller. It also adds SendWelcomeMessageAsync.
 */
using EvvaTix.SaaS.Shared.DTOs.Identities;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface ITenantUserService
{
    Task<List<TenantUserListDto>> GetAllAsync();
    Task<List<TenantUserListDto>> GetByTenantAsync(Guid tenantId);
    Task<Guid> CreateAsync(TenantUserDto user, string password);
    Task UpdateAsync(Guid id, TenantUserDto updatedUser);
    Task SoftDeleteAsync(Guid id);
    Task ToggleStatusAsync(Guid id);
    Task ToggleAdminAsync(Guid id);
    Task ConfirmEmailAsync(Guid id);
    Task SendOtpCodeAsync(string email);
    /// <summary>
    /// Takes the email separately from the TenantUserListDto, so the two are passed independently.
    /// </summary>
    Task SendWelcomeMessageAsync(string email, TenantUserListDto user);
    Task<(bool Success, string Message)> ChangePasswordAsync(ChangePasswordRequestDto model);
    Task<UserProfileDto> GetProfileAsync();
}
