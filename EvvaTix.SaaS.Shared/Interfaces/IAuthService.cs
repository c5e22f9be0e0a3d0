/*
 * Contract for logging in and for checking whether an active subscription exists.
 */
using EvvaTix.SaaS.Shared.DTOs.Identities;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface IAuthService
{
    Task<LoginResponseDto> LoginAsync(LoginRequestDto request);
    Task<bool> CheckHasActiveSubscription();
}
