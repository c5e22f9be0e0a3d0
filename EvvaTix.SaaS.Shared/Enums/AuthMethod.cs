/*
 * Has no members; variables of this type hold 0 unless cast.
 */
namespace EvvaTix.SaaS.Shared.Enums;

public enum AuthMethod { }
