/*
 * Reseller lookup data shape; it declares no members.
 */
namespace EvvaTix.SaaS.Shared.DTOs.Resellers;

public class ResellerLookupDto { }
