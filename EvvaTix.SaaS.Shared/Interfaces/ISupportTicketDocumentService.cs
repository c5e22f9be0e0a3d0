/*
 * Declares asynchronous handling of support ticket documents. It covers stream upload with ticket,
 * requester and user details, listing by ticket or across all tickets, deletion that takes
 * document and user Guids, and download URL retrieval.
 */
using EvvaTix.SaaS.Shared.DTOs.Supports;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface ISupportTicketDocumentService
{
    Task<StorageOperationResult> UploadTicketDocumentAsync(Guid ticketId, string ticketNumber, string requesterName, Stream fileStream, string fileName, string contentType, Guid userId);

    Task<List<SupportTicketDocumentListDto>> GetDocumentsByTicketIdAsync(Guid ticketId);

    Task<bool> DeleteDocumentAsync(Guid documentId, Guid userId);

    Task<string> GetDownloadUrlAsync(Guid documentId);

    /// <summary>
    /// Both date bounds default to null, so the parameterless call passes no range.
    /// </summary>
    Task<List<SupportTicketDocumentListDto>> GetAllDocumentsAsync(DateTime? startDate = null, DateTime? endDate = null);

}
