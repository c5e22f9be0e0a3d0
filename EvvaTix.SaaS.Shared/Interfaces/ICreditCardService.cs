/*
 * Contract for saving, listing and deleting card records and for marking one card as the default.
 */
using EvvaTix.SaaS.Shared.DTOs.Payments;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface ICreditCardService
{
    Task<Guid> AddCardAsync(CreateCreditCardDto dto);
    Task<List<CreditCardDto>> GetTenantCardsAsync();
    Task SetDefaultCardAsync(Guid cardId);
    Task DeleteCardAsync(Guid cardId);
}
