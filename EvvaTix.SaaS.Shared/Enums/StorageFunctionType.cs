/*
 * Storage purposes numbered from 1, so a default of 0 names none.
 */
namespace EvvaTix.SaaS.Shared.Enums;

public enum StorageFunctionType
{
    Documents = 1,
    Database = 2,
    Tickets = 3,
    Payment = 4,
}
