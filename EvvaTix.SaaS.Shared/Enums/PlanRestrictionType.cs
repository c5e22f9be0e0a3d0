/*
 * StorageBased is 0 and so the default; UserBased is 1.
 */
namespace EvvaTix.SaaS.Shared.Enums;

public enum PlanRestrictionType { StorageBased, UserBased }
