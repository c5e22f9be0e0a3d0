/*
 * Tells whether a tenant is identified as a person or as a legal entity. NotDefined is 0, so an
 * unset field defaults to it.
 */
using System.ComponentModel.DataAnnotations;

namespace EvvaTix.SaaS.Shared.Enums;

public enum TenantType
{
    [Display(Name = "Tanımsız", Description = "Kimlik tipi henüz netleşmemiş başlangıç kaydı.")]
    NotDefined = 0,

    [Display(Name = "Bireysel", Description = "TC Kimlik No tabanlı, bireysel müşteri profili.")]
    Individual = 1,

    [Display(Name = "Kurumsal", Description = "Vergi dairesi ve vergi numarası tabanlı, tüzel kişilik profili.")]
    Corporate = 2
}
