/*
 * Contract for notification template CRUD, where create and update return the resulting template
 * DTO.
 */
using EvvaTix.SaaS.Shared.DTOs.Settings;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface INotificationTemplateService
{
    Task<List<NotificationTemplateListDto>> GetAllAsync();
    Task<NotificationTemplateDto> GetByIdAsync(Guid id);
    Task<NotificationTemplateDto> CreateAsync(NotificationTemplateDto dto);
    /// <summary>
    /// Update takes the id inside the DTO rather than as a separate parameter.
    /// </summary>
    Task<NotificationTemplateDto> UpdateAsync(NotificationTemplateDto dto);
    Task DeleteAsync(Guid id);
}
