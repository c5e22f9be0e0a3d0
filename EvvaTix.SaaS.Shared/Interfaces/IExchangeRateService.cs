/*
 * Contract for exchange rate records by day or by date, rate lookup between two currencies or by
 * code, syncing from an ExchangeRateSource, and Excel export.
 */
using EvvaTix.SaaS.Shared.DTOs.Finance;
using EvvaTix.SaaS.Shared.Enums;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface IExchangeRateService
{
    Task<List<ExchangeRateListDto>> GetDailyRatesAsync();
    Task<List<ExchangeRateListDto>> GetRatesByDateAsync(DateTime date);
    Task<Guid> CreateAsync(ExchangeRateCreateDto dto);
    Task UpdateAsync(Guid id, ExchangeRateUpdateDto dto);
    Task DeleteAsync(Guid id);
    Task<decimal> GetRateAsync(Guid baseCurrencyId, Guid targetCurrencyId);
    Task<decimal> GetLiveRateAsync(string currencyCode);
    Task<int> SyncRatesAsync(ExchangeRateSource source, DateTime date);
    /// <summary>
    /// The export comes back as a byte array, and the caller saves or sends it.
    /// </summary>
    Task<byte[]> ExportToExcelAsync(DateTime date);
}
