/*
 * Request record naming a subscription, with an optional merchant reference and paid amount; the
 * offline flag defaults to false.
 */
namespace EvvaTix.SaaS.Shared.DTOs.Tenancy;

public record FinalizeRequestDto(Guid SubscriptionId, string? MerchantOid, decimal? PaidAmount, bool IsOfflineAction = false);
