/*
 * Immutable positional record carrying a tenant's plan, amount and usage limits.
 */
namespace EvvaTix.SaaS.Shared.DTOs.Tenancy;

/// <summary>
/// MerchantOid may be omitted by callers; it then defaults to null.
/// </summary>
public record SubscriptionRequestDto(
    Guid TenantId,
    Guid PlanId,
    decimal Amount,
    int? MaxUserCount,
    long StorageLimitInBytes,string? MerchantOid=null);
