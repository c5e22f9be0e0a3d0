/*
 * Holds storage quota, user counts and subscription end date, and computes remaining bytes,
 * percent used and days left from them on each read.
 */
using System;

namespace EvvaTix.SaaS.Shared.DTOs.Tenancy
{
    public class SubscriptionUsageDto
    {
        public long TotalQuotaBytes { get; set; }
        public long UsedBytes { get; set; }
        public long RemainingBytes => TotalQuotaBytes - UsedBytes;
        /// <summary>
        /// A zero quota gives 0 instead of dividing by zero; 250 of 1000 bytes gives 25.
        /// </summary>
        public double UsagePercentage => TotalQuotaBytes == 0 ? 0 : ((double)UsedBytes / TotalQuotaBytes) * 100;

        public int MaxUserCount { get; set; }
        public int ActiveUserCount { get; set; }

        public DateTime SubscriptionEndDate { get; set; }
        /// <summary>
        /// Counts whole days, truncated, against the current UTC time; the value is negative once
        /// the end date has passed.
        /// </summary>
        public int DaysRemaining => (SubscriptionEndDate - DateTime.UtcNow).Days;
    }
}
