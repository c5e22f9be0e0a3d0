/*
 * Holds one reseller wallet's name, balance, currency id and flags. Three of its fields carry
 * ViewInReport attributes with Turkish labels, each given 999 and true.
 */
using System;
using EvvaTix.SaaS.Shared.Attributes;

namespace EvvaTix.SaaS.Shared.DTOs.Resellers
{
    public class ResellerWalletDto
    {
        public Guid Id { get; set; }
        public Guid ResellerId { get; set; }
        
        [ViewInReport("Cüzdan Adı", 999, true)]
        public string WalletName { get; set; } = "Ana Cüzdan";

        /// <summary>
        /// Starts at 0, so an unset balance reads as empty.
        /// </summary>
        [ViewInReport("Bakiye", 999, true)]
        public decimal Balance { get; set; } = 0;

        public Guid CurrencyId { get; set; }
        
        [ViewInReport("Durum", 999, true)]
        public bool IsActive { get; set; } = true;
        
        public bool IsDefault { get; set; } // Sistem varsayılan cüzdanı mı?
    }
}
