/*
 * Declares asynchronous reseller operations keyed by Guid: list and single reads, create, update
 * and delete taking a ResellerDto, plus per-reseller tier and user lists, wallet and
 * wallet-transaction lists, and lookup entries, each list typed by its own DTO.
 */
using EvvaTix.SaaS.Shared.DTOs.Identities;
using EvvaTix.SaaS.Shared.DTOs.Resellers;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface IResellerService
{
    Task<List<ResellerListDto>> GetAllResellersAsync();
    Task<ResellerDto> GetResellerByIdAsync(Guid id);
    Task CreateResellerAsync(ResellerDto dto);
    Task UpdateResellerAsync(Guid id, ResellerDto dto);
    Task DeleteResellerAsync(Guid id);

    Task<List<ResellerTierListDto>> GetTiersByResellerIdAsync(Guid resellerId);

    Task<List<ResellerWalletListDto>> GetAllWalletsAsync();
    Task<List<WalletTransactionListDto>> GetWalletTransactionsAsync(Guid walletId);

    Task<List<ResellerLookupDto>> GetResellerLookupAsync();
    Task<List<ResellerUserListDto>> GetUsersByResellerIdAsync(Guid resellerId);
}
