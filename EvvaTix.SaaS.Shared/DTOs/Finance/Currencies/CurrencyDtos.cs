/*
 * Currency list and single-currency data shapes; both declare no members.
 */
namespace EvvaTix.SaaS.Shared.DTOs.Finance.Currencies;

public class CurrencyListDto { }
public class CurrencyDto { }
