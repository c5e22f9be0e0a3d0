using EvvaTix.SaaS.Shared.Enums;

namespace EvvaTix.SaaS.Shared.DTOs.Resellers;

/// <summary>
/// Input for one wallet transaction; the types follow WalletTransactionListDto.
/// </summary>
public class WalletTransactionDto
{
    public Guid WalletId { get; set; }
    public DateTime TransactionDate { get; set; }
    public decimal Amount { get; set; }
    public WalletTransactionType Type { get; set; }
    public string? Description { get; set; }
    public string? TransferDocumentNumber { get; set; }
}
