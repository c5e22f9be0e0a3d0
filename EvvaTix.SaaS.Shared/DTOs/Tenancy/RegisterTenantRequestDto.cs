/*
 * Carries what a client sends to register a new tenant: the data region, company and contact
 * identity, billing details, the first admin password, and protection and password-policy
 * settings. Only RegionId has a validation attribute, and [Required] rejects it when it is null.
 * The other members are plain settable properties, and some have defaults that apply when the
 * caller leaves them unset.
 */
using EvvaTix.SaaS.Shared.Enums;
using System;
using System.ComponentModel.DataAnnotations;
using FluentValidation;

namespace EvvaTix.SaaS.Shared.DTOs.Tenancy
{
    public class RegisterTenantRequestDto
    {
        // Dinamik Veri Bölgesi (Data Residency) Kuralı
        [Required(ErrorMessage = "Lütfen bir veri bölgesi seçiniz.")]
        public Guid? RegionId { get; set; }

        // Kurumsal Kimlik ve Yetkili Bilgileri
        public string CompanyName { get; set; }
        public string Identifier { get; set; }
        public string AuthorizedPersonName { get; set; }
        public string AuthorizedPersonPhone { get; set; }
        public string AuthorizedPersonEmail { get; set; }

        // Faturalama Detayları
        public string BillingTitle { get; set; }
        public string BillingAddress { get; set; }
        public string TaxNumber { get; set; }
        public string TaxOffice { get; set; }
        public string CorporateMail { get; set; }

        // Sistem Yöneticisi ve Güvenlik
        public string AdminPassword { get; set; }
        /// <summary>
        /// This has no initializer, so it is 0 when the caller omits it.
        /// </summary>
        public int PasswordExpiryDays { get; set; }

        // Koruma Ayarları
        public TenantType TenantType { get; set; } = TenantType.Corporate;
        /// <summary>
        /// Unless the request sends other values, files are kept 60 days and databases 14 days.
        /// </summary>
        public int DefaultFileRetentionDays { get; set; } = 60;
        public int DefaultDatabaseRetentionDays { get; set; } = 14;
        public int QuotaAlertPercentage { get; set; } = 80;
        public NotificationMethod NotificationPreference { get; set; } = NotificationMethod.Email;

        // Şifre Politikaları
        public bool EnforceStrongPassword { get; set; } = true;
        public int MinPasswordLength { get; set; } = 8;
    }
}
