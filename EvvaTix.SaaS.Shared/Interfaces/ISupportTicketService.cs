/*
 * Declares asynchronous support ticket operations: listings for all, active, tenant or reseller
 * tickets, Guid-keyed reads and writes, assignment to a host user Guid, resolution through a
 * dedicated DTO, and report and export generation.
 */
using EvvaTix.SaaS.Shared.DTOs.Supports;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface ISupportTicketService
{
    Task<List<SupportTicketListDto>> GetAllTicketsAsync();
    Task<List<SupportTicketListDto>> GetActiveTicketsAsync();
    Task<List<SupportTicketListDto>> GetTicketsByTenantIdAsync(Guid tenantId);
    Task<List<SupportTicketListDto>> GetTicketsByResellerIdAsync(Guid resellerId);
    Task<SupportTicketDto> GetTicketByIdAsync(Guid id);
    Task CreateTicketAsync(SupportTicketDto model);
    Task UpdateTicketAsync(Guid id, SupportTicketDto model);
    Task AssignTicketAsync(Guid id, Guid hostUserId);
    Task ResolveTicketAsync(SupportTicketResolveDto model);
    Task DeleteTicketAsync(Guid id);

    /// <summary>
    /// Both range bounds default to null.
    /// </summary>
    Task<List<SlaReportDto>> GetSlaReportAsync(DateTime? start = null, DateTime? end = null);
    /// <summary>
    /// Each export is for one ticket and returns the file bytes paired with a file name.
    /// </summary>
    Task<(byte[] File, string FileName)> GetPdfReportAsync(Guid ticketId);
    Task<(byte[] File, string FileName)> GetZipAttachmentsAsync(Guid ticketId);
}
