/*
 * Kinds of wallet ledger entries, numbered in groups: opening balance at 1 and 2, money in and out
 * at 10 and 11, commission and refund at 20 and 21, and manual correction at 99.
 */
using System.ComponentModel.DataAnnotations;

namespace EvvaTix.SaaS.Shared.Enums;

public enum WalletTransactionType
{
    [Display(Name = "Açılış Bakiyesi", Description = "Cüzdan ilk yaratıldığında tanımlanan bakiye.")]
    InitialBalance = 1,

    [Display(Name = "Açılış Bakiyesi Düzeltme", Description = "Açılış rakamındaki hataları dengelemek için yapılan müdahale.")]
    InitialBalanceCorrection = 2,

    [Display(Name = "Para Girişi (Ödeme)", Description = "Bayi tarafından yapılan ödeme veya bakiye yüklemesi.")]
    Deposit = 10,

    [Display(Name = "Para Çıkışı (Çekim)", Description = "Cüzdandan yapılan genel para çıkışı.")]
    Withdrawal = 11,

    [Display(Name = "Komisyon Hak Edişi", Description = "Fatura karşılığı bayiye ödenen komisyon tutarı.")]
    Commission = 20,

    /// <summary>
    /// Refund is described as lowering the balance, while Commission is described as an amount paid
    /// to the reseller.
    /// </summary>
    [Display(Name = "İade / İptal", Description = "Satış iptali veya iade işlemleri nedeniyle bakiye düşüşü.")]
    Refund = 21,

    [Display(Name = "Manuel Düzeltme", Description = "Operasyonel hataları gidermek için admin tarafından yapılan müdahale.")]
    ManualCorrection = 99
}
