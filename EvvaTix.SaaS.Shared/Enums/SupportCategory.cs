/*
 * Classifies support tickets by subject, with a Display label and description for each member.
 * Numbering starts explicitly at 1.
 */
using System.ComponentModel.DataAnnotations;

namespace EvvaTix.SaaS.Shared.Enums;

public enum SupportCategory
{
    /// <summary>
    /// Numbering from 1 means the default value, 0, matches no named member, so an unset category
    /// can be told apart from General.
    /// </summary>
    [Display(Name = "Genel Sorular", Description = "Kategoriye girmeyen genel destek talepleri.")]
    General = 1,

    [Display(Name = "Yazılım Hatası (Bug)", Description = "Sistemdeki teknik hatalar ve çökmeler.")]
    Bug = 2,

    [Display(Name = "Kullanıcı Deneyimi (UX)", Description = "Arayüz zorlukları ve kullanım önerileri.")]
    UXImprovement = 3,

    [Display(Name = "Ödeme ve Fatura", Description = "Abonelik, ödeme hataları ve fatura talepleri.")]
    Payment = 4,

    [Display(Name = "Kurulum ve Entegrasyon", Description = "Sisteme giriş veya dış servis bağlantı sorunları.")]
    Setup = 5,

    [Display(Name = "Performans", Description = "Sistemde yavaşlık veya donma şikayetleri.")]
    Performance = 6
}
