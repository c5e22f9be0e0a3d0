/*
 * Declares asynchronous CRUD over support ticket history entries. CreateAsync returns a
 * SupportTicketHistoryDto, while UpdateAsync takes only the DTO and no separate Guid.
 */
using EvvaTix.SaaS.Shared.DTOs.Supports;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface ISupportTicketHistoryService
{
    Task<List<SupportTicketHistoryListDto>> GetAllAsync();
    Task<List<SupportTicketHistoryListDto>> GetByTicketIdAsync(Guid ticketId);
    Task<SupportTicketHistoryDto> GetByIdAsync(Guid id);
    Task<SupportTicketHistoryDto> CreateAsync(SupportTicketHistoryDto dto);
    Task UpdateAsync(SupportTicketHistoryDto dto);
    Task DeleteAsync(Guid id);
}
