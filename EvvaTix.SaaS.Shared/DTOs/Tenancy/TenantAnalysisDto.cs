using System;
using System.Collections.Generic;
using EvvaTix.SaaS.Shared.Attributes;

namespace EvvaTix.SaaS.Shared.DTOs.Tenancy
{
    public class TenantAnalysisDto
    {
        // Finansal & Destek Verileri (Kural Motoru İçin)
        public double TotalPaidAmount { get; set; } // Toplam ödenen tutar
        public double LastInvoiceAmount { get; set; } // Son ödeme tutarı
        
        // Kullanım & Kapasite Verileri (Kural Motoru İçin)
        public double UsedStorageGB { get; set; }
        public double StorageUsagePercentage { get; set; }
        public int ActiveUserCount { get; set; }
        public int ActiveDeviceCount { get; set; }
        
        // Genel Sağlık Skoru
        public double HealthScore { get; set; } 
        /// <summary>
        /// Strictly above 50, so a score of exactly 50 counts as unhealthy.
        /// </summary>
        public bool IsHealthy => HealthScore > 50;
        public bool IsAtRiskOfChurn { get; set; } // Churn Risk
        
        /// <summary>
        /// Defaults to when the object is created, in UTC, unless a caller sets it.
        /// </summary>
        public DateTime LastAnalysisDate { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// The lists start empty, so they are never null unless a caller assigns null.
        /// </summary>
        public List<string> RuleBasedRecommendations { get; set; } = new();
        public List<string> AiBasedRecommendations { get; set; } = new();

        [ViewInReport("Müşteri Analiz Önerileri", 10, true)]
        public List<string> CurrentRecommendations { get; set; } = new();
    }
}
