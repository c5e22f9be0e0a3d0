/*
 * Declares asynchronous reseller-user operations: listing all users or a reseller's users,
 * creation with the password as a separate argument, Guid-keyed update and state toggles, and
 * email-keyed OTP sending.
 */
using EvvaTix.SaaS.Shared.DTOs.Identities;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface IResellerUserService
{
    Task<List<ResellerUserListDto>> GetAllAsync();
    Task<List<ResellerUserListDto>> GetByResellerAsync(Guid resellerId);
    Task<Guid> CreateAsync(ResellerUserDto user, string password);
    Task UpdateAsync(Guid id, ResellerUserDto updatedUser);
    Task SoftDeleteAsync(Guid id);
    Task ToggleStatusAsync(Guid id);
    Task ToggleAdminAsync(Guid id);
    Task ConfirmEmailAsync(Guid id);
    Task SendOtpCodeAsync(string email);
    /// <summary>
    /// The outcome comes back as a tuple that pairs a success flag with a message.
    /// </summary>
    Task<(bool Success, string Message)> ChangePasswordAsync(ChangePasswordRequestDto model);
    Task<UserProfileDto> GetProfileAsync();
}
