/*
 * Contract for host user management: CRUD, active and admin toggles, password change, profile, and
 * identity diagnostics.
 */
using EvvaTix.SaaS.Shared.DTOs.Identities;
using EvvaTix.SaaS.Shared.DTOs.SaaS;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface IHostUserService
{
    // CRUD
    Task<List<HostUserDto>> GetAllAsync();
    Task<HostUserDto?> GetByIdAsync(Guid id);
    Task<bool> CreateAsync(ManageHostUserDto model);
    Task<bool> UpdateAsync(Guid id, ManageHostUserDto model);
    Task<bool> DeleteAsync(Guid id);

    // Durum Yönetimi
    Task<bool> ToggleStatusAsync(Guid id);
    Task<bool> ToggleAdminAsync(Guid id);

    // Güvenlik & Profil
    Task<(bool Success, string Message)> ChangePasswordAsync(ChangePasswordRequestDto model);
    Task<UserProfileDto> GetProfileAsync();
    /// <summary>
    /// WhoAmIAsync and TestClaimsAsync take identity data from the caller and return an untyped
    /// object.
    /// </summary>
    Task<object> WhoAmIAsync(string name, bool isAuthenticated, bool isAdmin, IEnumerable<object> claims);
    Task<object> TestClaimsAsync(string name, IEnumerable<object> claims);
}
