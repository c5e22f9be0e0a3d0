/*
 * Immutable list row for a notification template, where each property's ViewInReport attribute
 * supplies its column caption.
 */
using EvvaTix.SaaS.Shared.Attributes;
using EvvaTix.SaaS.Shared.Enums;

namespace EvvaTix.SaaS.Shared.DTOs.Settings;

/// <summary>
/// Id and BodyTemplate set IsVisible = false, so they stay on each row without being shown as
/// columns.
/// </summary>
public record NotificationTemplateListDto(
    [property: ViewInReport("", 999, true, IsVisible = false)]
    Guid Id,
    [property: ViewInReport("Template Key", 999, true)]
    NotificationTemplateKey TemplateKey,
    [property: ViewInReport("", 999, true, IsVisible = false)]
    string BodyTemplate,
    [property: ViewInReport("Konu", 999, true)]
    string SubjectTemplate,
    [property: ViewInReport("Dil", 999, true)]
    string Language,
    [property: ViewInReport("Durum", 999, true)]
    bool IsActive
);
