/*
 * Carries reseller data: a profile with its commission model, notification channels, billing,
 * region and authorized contact fields, plus tier records that pair a minimum invoice count with a
 * commission rate. The batch form holds one threshold and rate together with a list of reseller
 * ids.
 */
using System;
using System.Collections.Generic;
using EvvaTix.SaaS.Shared.Enums;

namespace EvvaTix.SaaS.Shared.DTOs.Resellers
{
    public class ResellerDto
    {
        public Guid? Id { get; set; }

        public string Name { get; set; } = string.Empty;
        public string ResellerCode { get; set; } = string.Empty;
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// A new DTO starts on the Fixed model with a rate of 0, so it carries no commission until
        /// a rate is set.
        /// </summary>
        public ResellerModelType ModelType { get; set; } = ResellerModelType.Fixed;
        public decimal FixedCommissionRate { get; set; } = 0;
        public bool IsRecurring { get; set; } = true;
        /// <summary>
        /// With no initializer this is false by default, the same as the other two channels.
        /// </summary>
        public bool NotifyViaEmail { get; set; }
        public bool NotifyViaSms { get; set; } = false;
        public bool NotifyViaWhatsApp { get; set; } = false;

        public string? BillingTitle { get; set; }
        public string? BillingAddress { get; set; }
        public string? TaxNumber { get; set; }
        public string? TaxOffice { get; set; }
        public string? CorporateEmail { get; set; }


        public Guid? RegionId { get; set; }
        public string? RegionName { get; set; }

        public string AuthorizedPersonName { get; set; } = string.Empty;
        public string AuthorizedPersonEmail { get; set; } = string.Empty;
        public string AuthorizedPersonPhone { get; set; } = string.Empty;
    }

    public class ResellerTierBatchDto
    {
        public List<Guid> ResellerIds { get; set; } = new();
        public int MinInvoiceCount { get; set; }
        public decimal CommissionRate { get; set; }
    }

    public class ResellerTierDto
    {
        public Guid Id { get; set; }
        public Guid ResellerId { get; set; }
        public int MinInvoiceCount { get; set; }
        public decimal CommissionRate { get; set; }
    }
}
