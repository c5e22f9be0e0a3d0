/*
 * Flattens one subscription into a report row. Callers set the stored fields, and the read-only
 * properties recompute the remaining balance, binary-gigabyte figures, usage percentage, reseller
 * earnings and remaining days on every read. They therefore track the stored values, and
 * RemainingDays also tracks the current UTC clock. RemainingDays truncates the time span to whole
 * days and turns negative once EndDate has passed.
 */
using EvvaTix.SaaS.Shared.Attributes;
using EvvaTix.SaaS.Shared.Enums;

namespace EvvaTix.SaaS.Shared.DTOs.Tenancy
{
    /// <summary>
    /// Admin panelindeki abonelik listesi için hafif DTO.
    /// Sadece gerekli alanları taşır — gereksiz navigation yükü yoktur.
    /// </summary>
    public record SubscriptionListDto
    {
        [ViewInReport("", 999, true, IsVisible = false)]
        public Guid Id { get; set; }

        [ViewInReport("", 999, true, IsVisible = false)]
        public Guid TenantId { get; set; }

        [ViewInReport("Müşteri Adı", 999, true)]
        public string TenantName { get; set; }

        [ViewInReport("Bulut Planı", 999, true)]
        public string PlanName { get; set; }

        [ViewInReport("Başlangıç Tarihi", 999, true)]
        public DateTime StartDate { get; set; }

        [ViewInReport("Bitiş Tarihi", 999, true)]
        public DateTime EndDate { get; set; }

        [ViewInReport("Hoşgörü Bitiş Tarihi", 999, true)]
        public DateTime GracePeriodEndDate { get; set; }

        [ViewInReport("Durum", 999, true)]
        public string StatusName { get; set; } // "Active", "Expired" vb.

        [ViewInReport("Toplam Tutar", 999, true)]
        public decimal TotalAmount { get; set; }

        [ViewInReport("Ödenen Tutar", 999, true)]
        public decimal PaidAmount { get; set; }

        /// <summary>
        /// Not clamped: paying 120 against a total of 100 yields -20.
        /// </summary>
        [ViewInReport("Kalan Borç", 999, true, IsVisible = false)]
        public decimal RemainingBalance => TotalAmount - PaidAmount; // Frontend artık matematik yapmayacak

        [ViewInReport("Para Birimi", 999, true)]
        public string CurrencySymbol { get; set; }

        /// <summary>
        /// Divides by 1,073,741,824 (2^30) and rounds to two places, so 1,610,612,736 bytes shows
        /// as 1.5.
        /// </summary>
        [ViewInReport("Kota (GB)", 999, true)]
        public double QuotaInGB => Math.Round(StorageLimitInBytes / 1_073_741_824.0, 2);

        [ViewInReport("", 999, true, IsVisible = false)]
        public long StorageLimitInBytes { get; set; }

        /// <summary>
        /// A null, zero or negative value sends UsagePercentage to the storage branch.
        /// </summary>
        [ViewInReport("Max Kullanıcı", 999, true, IsVisible = false)]
        public int? MaxUserCount { get; set; }

        [ViewInReport("Kullanılan Kullanıcı", 999, true, IsVisible = false)]
        public int UsedUserCount { get; set; }

        /// <summary>
        /// Same conversion as QuotaInGB, applied to UsedBytes.
        /// </summary>
        [ViewInReport("Kullanılan (GB)", 999, true)]
        public double UsedGB => Math.Round(UsedBytes / 1_073_741_824.0, 2);

        [ViewInReport("", 999, true, IsVisible = false)]
        public long UsedBytes { get; set; }

        // Hesaplanmış property — CANLI veriden (tenant'ın GÜNCEL değerleri) hesaplanır
        [ViewInReport("Doluluk (%)", 999, true)]
        public double UsagePercentage
        {
            // Example: 3 users of 5 gives 60; with no user limit, 512 MB used of 2 GB gives 25.
            // Neither branch caps the result, so overuse reports above 100.
            get
            {
                // Eğer kullanıcı limiti (MaxUserCount) tanımlıysa (1, 5, 10 vb.), doluluk kullanıcı sayısına göre hesaplanır.
                // Sadece limit boşsa (örneğin Sınırsız paketler veya Enterprise) depo kotası baz alınır.
                if (MaxUserCount != null && MaxUserCount > 0)
                    return Math.Round((UsedUserCount / (double)MaxUserCount.Value) * 100.0, 2);

                if (StorageLimitInBytes > 0)
                    return Math.Round((UsedBytes / (double)StorageLimitInBytes) * 100.0, 2);

                // Reached when neither limit is positive, which avoids dividing by zero.
                return 0;
            }
        }

        [ViewInReport("Otomatik Yenileme", 999, true)]
        public bool AutoRenew { get; set; }

        [ViewInReport("Bayi Adı", 999, true)]
        public string? ResellerName { get; set; }

        /// <summary>
        /// Enum counterpart carried alongside StatusName; the two are set independently.
        /// </summary>
        [ViewInReport("Durum Enum", 999, true, IsVisible = false)]
        public SubscriptionStatus Status { get; set; }

        // ── Bayi Kazanç Takibi ──
        [ViewInReport("Bayi Komisyonu (%)", 999, true, IsVisible = false)]
        public decimal? ResellerCommissionRateAtPurchase { get; set; }

        /// <summary>
        /// The rate is a percentage and null counts as zero, so 200 paid at 15 gives 30.
        /// </summary>
        [ViewInReport("Bayi Kazancı", 999, true, IsVisible = false)]
        public decimal ResellerEarnings => PaidAmount * ((ResellerCommissionRateAtPurchase ?? 0) / 100m);

        // Kalan gün sayısı (DTO'dan direkt okunabilir)
        [ViewInReport("Kalan Gün", 999, true)]
        public int RemainingDays => (EndDate - DateTime.UtcNow).Days;
    }
}
