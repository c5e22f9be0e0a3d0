/*
 * Names the kinds of history entries recorded against a support ticket, numbered 1 to 10, each
 * with a display label and description. Creation, status, staff, notes, priority, resolution,
 * closing and reopening each get their own code.
 */
using System.ComponentModel.DataAnnotations;

namespace EvvaTix.SaaS.Shared.Enums;

public enum SupportTransactionType
{
    [Display(Name = "Talep Oluşturuldu", Description = "Yeni bir destek talebi sisteme kaydedildi.")]
    TicketCreated = 1,

    [Display(Name = "Durum Güncellendi", Description = "Talebin mevcut statüsü (Açık, İşlemde vb.) değiştirildi.")]
    StatusChanged = 2,

    /// <summary>
    /// StaffAssigned describes a first routing to staff or a department, while StaffChanged covers
    /// handing over from one responsible person to another.
    /// </summary>
    [Display(Name = "Personel Atandı", Description = "Talep, teknik bir personele veya departmana yönlendirildi.")]
    StaffAssigned = 3,

    [Display(Name = "Personel Değişikliği", Description = "Talep üzerindeki sorumlu personel başka birine devredildi.")]
    StaffChanged = 4,

    [Display(Name = "Müşteri Notu", Description = "Müşteri (Tenant/Reseller) tarafından yeni bir bilgi eklendi.")]
    CustomerNoteAdded = 5,

    /// <summary>
    /// InternalNoteAdded is described as a note the customer cannot see, unlike CustomerNoteAdded,
    /// which the customer adds.
    /// </summary>
    [Display(Name = "Dahili Not", Description = "Teknik ekip tarafından bilet içerisine görünmez not eklendi.")]
    InternalNoteAdded = 6,

    [Display(Name = "Öncelik Değişimi", Description = "Talebin aciliyet seviyesi operasyonel nedenlerle güncellendi.")]
    PriorityChanged = 7,

    [Display(Name = "Çözüm Sunuldu", Description = "Problem giderildi ve çözüm açıklaması sisteme girildi.")]
    ResolutionProvided = 8,

    [Display(Name = "Talep Kapatıldı", Description = "Çözülen veya iptal edilen talep arşive alındı.")]
    TicketClosed = 9,

    [Display(Name = "Yeniden Açıldı", Description = "Kapatılan talep, sorunun devam etmesi üzerine aktif hale getirildi.")]
    TicketReopened = 10
}
