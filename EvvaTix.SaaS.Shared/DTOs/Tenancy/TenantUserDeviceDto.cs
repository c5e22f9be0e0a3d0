/*
 * Describes one device registered to a tenant user, including its authorization and revocation
 * state and its last seen activity.
 */
namespace EvvaTix.SaaS.Shared.DTOs.Tenancy;

public class TenantUserDeviceDto
{
    public Guid Id { get; set; }
    public Guid UserId { get; set; }

    public string DeviceId { get; set; }

    public string DeviceName { get; set; }

    public string? DeviceFriendlyName { get; set; }

    public string OS { get; set; }

    public bool IsAuthorized { get; set; }

    public bool IsRevoked { get; set; }

    public string RevokedReason { get; set; }

    /// <summary>
    /// Nullable, so it can stay empty while IsRevoked is false.
    /// </summary>
    public DateTime? RevokedAtUtc { get; set; }
    public string LastIpAddress { get; set; }

    public DateTime? LastActiveDate { get; set; }
    public string AgentVersion { get; set; }
}
