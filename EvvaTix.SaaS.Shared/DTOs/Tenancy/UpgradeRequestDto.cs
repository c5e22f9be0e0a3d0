/*
 * Carries a request to move to another plan, along with its order reference and amount.
 */
namespace EvvaTix.SaaS.Shared.DTOs.Tenancy;

public class UpgradeRequestDto
{
    public Guid NewPlanId { get; set; }
    public string MerchantOid { get; set; } = default!;
    public decimal Amount { get; set; }
}
