using System.ComponentModel.DataAnnotations;

namespace EvvaTix.SaaS.Shared.Enums;

/// <summary>
/// Destek talebi sahibinin tipini belirten enumeration.
/// </summary>
public enum SupportTicketType
{
    /// <summary>
    /// Identifies who owns a ticket; starts at 1 so 0 means unset.
    /// </summary>
    [Display(Name = "Kiracı", Description = "Kiracılar için destek talepleri.")]
    Tenant = 1,

    [Display(Name = "Bayi", Description = "Bayiler için destek talepleri.")]
    Reseller = 2
}
