/*
 * Contract for creating invoices from a subscription payment, producing PDF output, and listing,
 * showing and cancelling invoices.
 */
using EvvaTix.SaaS.Shared.DTOs.Finance;
using EvvaTix.SaaS.Shared.Enums;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface IInvoiceService
{
    /// <summary>
    /// Creating an invoice needs both a subscription id and a payment history id.
    /// </summary>
    Task CreateInvoiceFromSubscriptionAsync(Guid subscriptionId, Guid paymentHistoryId);
    Task<byte[]> GenerateInvoicePdfAsync(Guid invoiceId);
    Task<List<InvoiceListDto>> GetAllInvoicesAsync(string? search);
    Task<InvoiceDto> GetInvoiceDetailAsync(Guid id);
    Task CancelInvoiceAsync(Guid id, string reason, SubscriptionStatus? suspendSubscription);
    Task<List<InvoiceDto>> GetInvoicesBySubscriptionIdAsync(Guid subscriptionId);
}
