/*
 * Fixed is the only member and, being 0, the default.
 */
namespace EvvaTix.SaaS.Shared.Enums;

public enum ResellerModelType { Fixed }
