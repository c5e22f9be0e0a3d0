/*
 * Declares asynchronous wallet transaction operations. Create, info update, delete and cancel each
 * return a bool, and reads cover all transactions, one wallet, a Guid or a transaction number.
 */
using EvvaTix.SaaS.Shared.DTOs.Resellers;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface IWalletTransactionService
{
    Task<List<WalletTransactionListDto>> GetAllTransactionsAsync();
    Task<List<WalletTransactionListDto>> GetTransactionsByWalletIdAsync(Guid walletId);
    Task<WalletTransactionDto> GetTransactionByIdAsync(Guid id);
    Task<bool> CreateTransactionAsync(WalletTransactionDto transactionDto);
    /// <summary>
    /// Takes only description and transferDocumentNumber, not a full DTO.
    /// </summary>
    Task<bool> UpdateTransactionInfoAsync(Guid id, string description, string transferDocumentNumber);
    Task<bool> DeleteTransactionAsync(Guid id);
    Task<bool> CancelTransactionAsync(Guid id);
    /// <summary>
    /// The lookup by transaction number is nullable, unlike the lookup by Guid.
    /// </summary>
    Task<WalletTransactionDto?> GetByTransactionNumberAsync(string transactionNumber);
}
