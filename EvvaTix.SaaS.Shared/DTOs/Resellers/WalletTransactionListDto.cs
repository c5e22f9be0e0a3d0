/*
 * Immutable row for wallet transaction lists and reports. It carries the stored fields plus two
 * computed properties that also carry the report attribute. Direction turns the transaction type,
 * the sign of the amount and the cancellation flag into an inflow, outflow, cancelled or
 * undetermined label. TypeDisplayName gives the enum member name as text. Both are recomputed from
 * the positional values on every read, so they always match those values.
 */
using EvvaTix.SaaS.Shared.Enums;
using System;

namespace EvvaTix.SaaS.Shared.DTOs.Resellers;

public record WalletTransactionListDto(
    [property: EvvaTix.SaaS.Shared.Attributes.ViewInReport("", 999, true, IsVisible = false)] Guid Id,
    [property: EvvaTix.SaaS.Shared.Attributes.ViewInReport("", 999, true, IsVisible = false)] Guid WalletId,
    [property: EvvaTix.SaaS.Shared.Attributes.ViewInReport("Cüzdan Adı", 999, true)] string WalletName,
    [property: EvvaTix.SaaS.Shared.Attributes.ViewInReport("Para Birimi", 999, true)] string CurrencyCode,
    [property: EvvaTix.SaaS.Shared.Attributes.ViewInReport("İşlem No", 999, true)] string TransactionNumber,
    [property: EvvaTix.SaaS.Shared.Attributes.ViewInReport("İşlem Tarihi", 999, true)] DateTime TransactionDate,
    [property: EvvaTix.SaaS.Shared.Attributes.ViewInReport("Tutar", 999, true)] decimal Amount,
    [property: EvvaTix.SaaS.Shared.Attributes.ViewInReport("İşlem Tipi", 999, true)] WalletTransactionType Type,
    [property: EvvaTix.SaaS.Shared.Attributes.ViewInReport("Belge No", 999, true)] string? TransferDocumentNumber,
    [property: EvvaTix.SaaS.Shared.Attributes.ViewInReport("Açıklama", 999, true)] string? Description,
    [property: EvvaTix.SaaS.Shared.Attributes.ViewInReport("", 999, true, IsVisible = false)] Guid? ReferenceInvoiceId,
    [property: EvvaTix.SaaS.Shared.Attributes.ViewInReport("İptal Edildi mi?", 999, true)] bool IsCancelled,
    [property: EvvaTix.SaaS.Shared.Attributes.ViewInReport("İptal Tarihi", 999, true)] DateTime? CancelledDate
)
{
    [EvvaTix.SaaS.Shared.Attributes.ViewInReport("İşlem Yönü", 999, true)]
    public string Direction => GetDirection();

    /// <summary>
    /// Enum ToString gives the member name, or the underlying number if the value matches no
    /// defined member.
    /// </summary>
    [EvvaTix.SaaS.Shared.Attributes.ViewInReport("Tür Detayı", 999, true)]
    public string TypeDisplayName => Type.ToString();

    private string GetDirection()
    {
        // Cancellation is checked before the type, so a cancelled Deposit shows the cancelled
        // label rather than inflow.
        if (IsCancelled)
            return "İPTAL EDİLDİ";

        // Correction types have no fixed direction, so the sign of Amount decides it, and zero
        // counts as inflow. For example, a ManualCorrection of -25 is outflow, while one of 0 is
        // inflow. Any enum value not listed here gets the undetermined label.
        return Type switch
        {
            WalletTransactionType.InitialBalance or
            WalletTransactionType.Deposit or
            WalletTransactionType.Commission => "Giriş (+)",

            WalletTransactionType.Withdrawal or
            WalletTransactionType.Refund            => "Çıkış (-)",

            WalletTransactionType.InitialBalanceCorrection or
            WalletTransactionType.ManualCorrection => Amount >= 0 ? "Giriş (+)" : "Çıkış (-)",

            _ => "Belirsiz"
        };
    }
}
