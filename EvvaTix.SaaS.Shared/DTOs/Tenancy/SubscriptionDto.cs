using EvvaTix.SaaS.Shared.Enums;
using System;

namespace EvvaTix.SaaS.Shared.DTOs.Tenancy
{
    /// <summary>
    /// Aktif abonelik bilgilerini ve kullanım özetlerini taşır.
    /// </summary>
    public class SubscriptionDto
    {
        public Guid Id { get; set; }
        public string PlanName { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime? GracePeriodEndDate { get; set; }
        public string StatusName { get; set; }
        public SubscriptionStatus Status { get; set; }
        
        public long StorageLimitInBytes { get; set; }
        public int? MaxUserCount { get; set; }
        public int? UsedUserCount { get; set; }
        public long? UsedBytes { get; set; }

        // Faturalandırma ve Yaklaşan Bitiş Kontrolü
        public decimal PaidAmount { get; set; }
        public string CurrencySymbol { get; set; }
        
        /// <summary>
        /// Compares against UtcNow, so EndDate is expected in UTC; already-expired subscriptions
        /// also count, since the difference is negative.
        /// </summary>
        public bool IsExpiringSoon => (EndDate - DateTime.UtcNow).TotalDays <= 7;

        // Bayi Komisyonu ve Satın Alma Anında Dondurulan Oranlar
        public Guid? ResellerId { get; set; }
        public string ResellerName { get; set; }
        /// <summary>
        /// Rates are whole percentages; for example 15 means 15%.
        /// </summary>
        public decimal? ResellerCommissionRateAtPurchase { get; set; }
        public decimal? ResellerDiscountRateAtPurchase { get; set; }

        /// <summary>
        /// Kurumun ödediği tutar üzerinden donmuş bayi komisyon kazancı.
        /// </summary>
        public decimal ResellerEarnings => PaidAmount * ((ResellerCommissionRateAtPurchase ?? 0) / 100m);
    }
}
