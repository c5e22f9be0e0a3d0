/*
 * Plan, pricing, billing, subscription and agent registration data shapes; all eleven declare no
 * members, the generic ApiResultDto included.
 */
namespace EvvaTix.SaaS.Shared.DTOs.Tenancy;

public class CloudPlanPriceListDto { }
public class CloudPlanPriceDto { }
public class CloudPlanDto { }
public class CloudPlanAnalysisDto { }
public class CloudPlanPriceHistoryDto { }
public class BillingInfoDto { }
public class ActiveSubscriptionDto { }
public class AgentStatusResponse { }
public class ApiResultDto<T> { }
public class AgentRegisterRequestDto { }
public class AgentRegisterResponseDto { }
