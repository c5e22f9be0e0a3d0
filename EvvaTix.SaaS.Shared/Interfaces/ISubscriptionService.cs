/*
 * Declares asynchronous subscription operations over plans, tenants and payments. Several methods
 * take an optional tenantId that defaults to null, so one signature serves calls that pass a
 * tenant and calls that omit it.
 */
using EvvaTix.SaaS.Shared.DTOs.Payments;
using EvvaTix.SaaS.Shared.DTOs.Tenancy;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface ISubscriptionService
{
    Task<ActiveSubscriptionDto?> GetActiveSubscriptionAsync(Guid subscriptionId);
    Task<List<SubscriptionDto>> GetSubscriptionHistoryAsync(Guid? tenantId = null);
    Task<List<SubscriptionListDto>> GetAllSubscriptionsAsync();
    Task<List<SubscriptionListDto>> GetSubscriptionsByTenantIdAsync(Guid tenantId);
    Task<Guid> StartSubscriptionAsync(SubscriptionRequestDto request);
    /// <summary>
    /// Takes a merchantOid and an amount along with the pricing plan Guid. The bool reports the
    /// outcome.
    /// </summary>
    Task<bool> ExtendSubscriptionAsync(Guid pricingPlanId, string merchantOid, decimal amount, Guid? tenantId = null);
    Task<bool> ChangePlanAsync(UpgradeRequestDto dto, Guid? tenantId = null);
    Task<bool> SetAutoRenewalAsync(bool status, Guid? tenantId = null, Guid? subscriptionId = null);
    Task<bool> TerminateSubscriptionAsync(Guid subscriptionId, string reason);
    Task<SubscriptionUsageDto?> GetUsageStatsAsync(Guid? tenantId = null);
    /// <summary>
    /// merchantOid and paidAmount are optional and isOfflineAction defaults to false, so the
    /// smallest call passes only the subscription Guid.
    /// </summary>
    Task<bool> FinalizeSubscriptionAsync(Guid subscriptionId, string? merchantOid = null, decimal? paidAmount = null, bool isOfflineAction = false);
    /// <summary>
    /// Takes a CreatePaymentMessageDto rather than the SubscriptionRequestDto used by
    /// StartSubscriptionAsync.
    /// </summary>
    Task<bool> CreateOfflineSubscriptionAsync(CreatePaymentMessageDto request);
}
