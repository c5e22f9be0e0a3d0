/*
 * Request carrying the auto-renew status; tenant and subscription ids are optional and default to
 * null.
 */
namespace EvvaTix.SaaS.Shared.DTOs.Tenancy;

public record SetAutoRenewRequest(bool Status, Guid? TenantId = null, Guid? SubscriptionId = null);
