/*
 * Declares asynchronous device operations keyed by a string device id, including revocation with a
 * reason, authorization and status reads, plus per-user listing and bulk revocation.
 */
using EvvaTix.SaaS.Shared.DTOs.Tenancy;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface ITenantDeviceService
{
    Task<List<TenantUserDeviceDto>> GetByUserAsync(Guid userId);
    Task RevokeDeviceAsync(string deviceId, string reason);
    Task AuthorizeDeviceAsync(string deviceId);
    Task<AgentStatusResponse> GetDeviceStatusAsync(string deviceId);
    Task RevokeAllDevicesAsync(Guid userId, string reason);
}
