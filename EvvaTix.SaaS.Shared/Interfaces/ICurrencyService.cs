/*
 * Contract for currency records that adds base-currency selection, status toggling and rate
 * syncing from TCMB to the usual CRUD.
 */
using EvvaTix.SaaS.Shared.DTOs.Finance.Currencies;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface ICurrencyService
{
    Task<List<CurrencyListDto>> GetAllAsync();
    Task<CurrencyDto> GetByIdAsync(Guid id);
    Task<Guid> CreateAsync(CurrencyDto dto);
    Task UpdateAsync(Guid id, CurrencyDto dto);
    Task DeleteAsync(Guid id);
    Task SetBaseCurrencyAsync(Guid id);
    Task ToggleStatusAsync(Guid id);
    Task SyncRatesFromTcmbAsync();
}
