/*
 * Contract for rendering an invoice document model into PDF bytes.
 */
using EvvaTix.SaaS.Shared.DTOs.Finance;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface IInvoiceDocumentService
{
    Task<byte[]> GeneratePdfBytes(InvoiceDocumentModel model);
}
