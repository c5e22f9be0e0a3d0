/*
 * Renders the template chosen by a NotificationTemplateKey into a subject and a body, with an
 * optional tenantId.
 */
using EvvaTix.SaaS.Shared.Enums;

namespace EvvaTix.SaaS.Shared.Interfaces;

public interface ITemplateService
{
    Task<(string Subject, string Body)> RenderTemplateAsync(NotificationTemplateKey key, object model, Guid? tenantId = null);

}
