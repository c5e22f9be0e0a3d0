/*
 * Declares asynchronous wallet operations whose writes each return a bool. UpdateBalanceAsync
 * takes a newBalance value, while AdjustBalanceAsync takes an amount together with a description.
 */
using EvvaTix.SaaS.Shared.DTOs.Resellers;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface IResellerWalletService
{
    Task<List<ResellerWalletListDto>> GetAllAsync();
    Task<List<ResellerWalletListDto>> GetAllByIdAsync(Guid resellerId);
    Task<ResellerWalletDto> GetByIdAsync(Guid id);
    Task<List<ResellerWalletDto>> GetByResellerIdAsync(Guid resellerId);
    Task<bool> CreateAsync(ResellerWalletDto dto);
    Task<bool> DeleteAsync(Guid id);
    Task<bool> UpdateAsync(Guid id, ResellerWalletDto dto);
    Task<bool> UpdateBalanceAsync(Guid id, decimal newBalance);
    Task<bool> AdjustBalanceAsync(Guid id, decimal amount, string description);
    Task<bool> HasAnyTransactionsAsync(Guid walletId);
}
