/*
 * Carries one tenant's row for a list or report. Each property holds a tenant field, and most
 * carry a ViewInReport attribute with a caption, the same 999 and true arguments, and either an
 * Order or IsVisible = false. Being a record, two instances of the same type compare equal when
 * every property value matches.
 */
using EvvaTix.SaaS.Shared.Attributes;
using EvvaTix.SaaS.Shared.Enums;
using System;

namespace EvvaTix.SaaS.Shared.DTOs.Tenancy
{
    /// <summary>
    /// Uses settable properties rather than positional parameters, so instances are filled by
    /// object initializers or mapping code after construction.
    /// </summary>
    public record TenantListDto
    {
        /// <summary>
        /// Id and the other Guid keys below have an empty caption and IsVisible = false, while
        /// their readable counterparts such as RegionName and ResellerName carry Order values.
        /// </summary>
        [ViewInReport("", 999, true, IsVisible = false)]
        public Guid Id { get; set; }
        [ViewInReport("Müşteri Adı", 999, true, Order = 1)]
        public string Name { get; set; }
        [ViewInReport("Kiracı Kodu", 999, true, Order = 2)]
        public string Identifier { get; set; }
        [ViewInReport("Bölge", 999, true, Order = 3)]
        public string RegionName { get; set; }
        [ViewInReport("", 999, true, IsVisible = false)]
        public Guid? RegionId { get; set; }
        [ViewInReport("Müşteri Tipi", 999, true, Order = 4)]
        public TenantType TenantType { get; set; }
        [ViewInReport("Yetkili Kişi", 999, true, Order = 5)]
        public string? AuthorizedPersonName { get; set; }
        [ViewInReport("E-Posta", 999, true, Order = 6)]
        public string? AuthorizedPersonEmail { get; set; }
        [ViewInReport("Yetkili Telefon", 999, true, Order = 7)]
        public string? AuthorizedPersonPhone { get; set; }
        /// <summary>
        /// Order values run from 1 to 8 up to here and resume at 11 for the password and retention
        /// settings.
        /// </summary>
        [ViewInReport("Durum", 999, true, Order = 8)]
        public bool IsActive { get; set; }
        [ViewInReport("Güçlü Şifre", 999, true, Order = 11)]
        public bool EnforceStrongPassword { get; set; }
        [ViewInReport("Min Şifre Uzunluğu", 999, true, Order = 12)]
        public int MinPasswordLength { get; set; }
        [ViewInReport("Şifre Ömrü (Gün)", 999, true, Order = 13)]
        public int PasswordExpiryDays { get; set; }
        [ViewInReport("Dosya Saklama (Gün)", 999, true, Order = 14)]
        public int DefaultFileRetentionDays { get; set; }
        [ViewInReport("Veritabanı Saklama (Gün)", 999, true, Order = 15)]
        public int DefaultDatabaseRetentionDays { get; set; }
        /// <summary>
        /// NotificationPreference alone has no ViewInReport attribute, while the three NotifyVia
        /// flags that follow are marked IsVisible = false.
        /// </summary>
        public NotificationMethod NotificationPreference { get; set; }
        [ViewInReport("E-Posta Bildirimi", 999, true, IsVisible = false)]
        public bool NotifyViaEmail { get; set; }
        [ViewInReport("SMS Bildirimi", 999, true, IsVisible = false)]
        public bool NotifyViaSms { get; set; }
        [ViewInReport("WhatsApp Bildirimi", 999, true, IsVisible = false)]
        public bool NotifyViaWhatsApp { get; set; }
        /// <summary>
        /// The billing, tax and corporate email fields are nullable and all marked IsVisible =
        /// false.
        /// </summary>
        [ViewInReport("Fatura Unvanı", 999, true, IsVisible = false)]
        public string? BillingTitle { get; set; }
        [ViewInReport("Fatura Adresi", 999, true, IsVisible = false)]
        public string? BillingAddress { get; set; }
        [ViewInReport("Vergi Numarası", 999, true, IsVisible = false)]
        public string? TaxNumber { get; set; }
        [ViewInReport("Vergi Dairesi", 999, true, IsVisible = false)]
        public string? TaxOffice { get; set; }
        [ViewInReport("Kurumsal E-Posta", 999, true, IsVisible = false)]
        public string? CorporateEmail { get; set; }
        [ViewInReport("Üyelik Var mı", 999, true, IsVisible = false)]
        public bool HasAnySubscription { get; set; }
        /// <summary>
        /// ResellerName and DefaultStorageServerName are nullable strings paired with nullable Guid
        /// keys, so both the name and its key may be null for a tenant.
        /// </summary>
        [ViewInReport("Referans Bayi", 999, true, Order = 16)]
        public string? ResellerName { get; set; }
        [ViewInReport("", 999, true, IsVisible = false)]
        public Guid? ResellerId { get; set; }
        [ViewInReport("Depolama Sunucusu", 999, true, Order = 17)]
        public string? DefaultStorageServerName { get; set; }
        [ViewInReport("", 999, true, IsVisible = false)]
        public Guid? DefaultStorageServerId { get; set; }
    }
}
