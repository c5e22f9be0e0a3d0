/*
 * Steps of a ticket's lifecycle, numbered 1 to 5 from Open to Closed, each with a label and a
 * description for display.
 */
using System.ComponentModel.DataAnnotations;

namespace EvvaTix.SaaS.Shared.Enums;

/// <summary>
/// Destek taleplerinin yaşam döngüsünü temsil eden enumeration.
/// </summary>
public enum SupportStatus
{
    [Display(Name = "Yeni Açıldı", Description = "Talep henüz bir personel tarafından devralınmadı.")]
    Open = 1,

    [Display(Name = "İşlemde", Description = "Personel şu anda talep üzerinde çalışıyor.")]
    InProgress = 2,

    /// <summary>
    /// WaitingUser marks a ticket that is paused on the customer rather than on staff.
    /// </summary>
    [Display(Name = "Cevap Bekleniyor", Description = "Kullanıcıdan ek bilgi veya onay bekleniyor.")]
    WaitingUser = 3,

    [Display(Name = "Çözüldü", Description = "Talep başarıyla yanıtlandı ve sorun giderildi.")]
    Resolved = 4,

    /// <summary>
    /// Closed differs from Resolved because its description says the ticket has also been moved to
    /// the archive.
    /// </summary>
    [Display(Name = "Kapatıldı", Description = "İşlem tamamlandı ve ticket arşive kaldırıldı.")]
    Closed = 5
}
