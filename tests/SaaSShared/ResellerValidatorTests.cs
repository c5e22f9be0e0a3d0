/*
 * Runs the reseller validators on DTOs and compares the exact, ordered list of error messages, so
 * the test pins down both which rules fire and the order they report in. Errors flattens a
 * FluentValidation result to its messages, and an empty array means the DTO passed. The wallet
 * test also uses the validator's ValidateValue to check one property at a time.
 */
using EvvaTix.SaaS.Shared.DTOs.Resellers;
using EvvaTix.SaaS.Shared.Enums;
using EvvaTix.SaaS.Shared.Validators.Resellers;
using Xunit;

namespace EvvaTix.SaaS.Backup.Tests.SaaSShared;

public class ResellerValidatorTests
{
    static string[] Errors<T>(FluentValidation.AbstractValidator<T> v, T dto) => v.Validate(dto).Errors.Select(e => e.ErrorMessage).ToArray();

    [Theory]
    [InlineData("3820012340", "ali@bayi.com.tr", "0532 123 45 67", null)]
    [InlineData("3820012349", "ali@bayi.com.tr", "0532 123 45 67", "Geçersiz Vergi No.")]
    [InlineData("10000000146", "ali@bayi.com.tr", "+90 (532) 123-4567", null)]
    [InlineData("10000000147", "ali@bayi.com.tr", "0532 123 45 67", "Geçersiz TC Kimlik No.")]
    [InlineData("10000000157", "ali@bayi.com.tr", "0532 123 45 67", "Geçersiz TC Kimlik No.")]
    [InlineData("01234567840", "ali@bayi.com.tr", "0532 123 45 67", "Geçersiz TC Kimlik No.")]
    [InlineData("123456789", "ali@bayi", "0532-ab", "Geçerli bir e-posta adresi giriniz.|Geçerli bir telefon numarası giriniz.|Vergi No 10, TC No 11 haneli olmalıdır.")]
    public void Reseller_checks_tax_number_identity_number_email_and_phone(string tax, string email, string phone, string? expected)
    {
        var dto = new ResellerDto { Name = "Bayi", ResellerCode = "B01", AuthorizedPersonName = "Ali", AuthorizedPersonEmail = email, AuthorizedPersonPhone = phone,
            TaxNumber = tax, TaxOffice = "Kadıköy", BillingTitle = "Bayi Ltd.", BillingAddress = "İstanbul", FixedCommissionRate = 100 };
        // A null expectation becomes an empty array, so Assert.Equal then demands no errors at
        // all.
        Assert.Equal(expected?.Split('|') ?? [], Errors(new ResellerDtoValidator(), dto));
    }

    [Fact]
    public void Tier_allows_zero_invoices_and_full_rate_and_rejects_out_of_range()
    {
        var v = new ResellerTierDtoValidator();
        // Zero invoices and a rate of exactly 100 both pass, so both bounds are inclusive.
        Assert.Empty(Errors(v, new ResellerTierDto { ResellerId = Guid.NewGuid(), MinInvoiceCount = 0, CommissionRate = 100 }));
        Assert.Equal(["Bir bayi seçilmesi zorunludur.", "Minimum fatura sayısı negatif olamaz.", "Komisyon oranı %0 ile %100 arasında olmalıdır."],
            Errors(v, new ResellerTierDto { MinInvoiceCount = -1, CommissionRate = 100.5m }));
    }

    [Fact]
    public async Task Wallet_field_check_rejects_missing_reseller_and_currency_but_not_negative_balance()
    {
        var v = new ResellerWalletDtoValidator();
        var dto = new ResellerWalletDto { Balance = -10 };
        // ValidateValue checks one named property; the -10 balance raises nothing, so negative
        // balances are allowed.
        Assert.Equal(["Cüzdanın bir bayiye atanması zorunludur."], await v.ValidateValue(dto, nameof(ResellerWalletDto.ResellerId)));
        Assert.Empty(await v.ValidateValue(dto, nameof(ResellerWalletDto.Balance)));
        // Giving both ids the same new Guid is enough for the whole DTO to pass.
        dto.ResellerId = dto.CurrencyId = Guid.NewGuid();
        Assert.Empty(Errors(v, dto));
    }

    [Fact]
    public void Transaction_accepts_negative_amount_and_rejects_zero_future_and_unknown_type()
    {
        var v = new WalletTransactionDtoValidator();
        var dto = new WalletTransactionDto { WalletId = Guid.NewGuid(), TransactionDate = DateTime.Now, Amount = -50, Type = WalletTransactionType.Refund };
        Assert.Empty(Errors(v, dto));
        Assert.Equal(["İşlemin bir cüzdanla ilişkilendirilmesi zorunludur.", "Gelecek bir tarihe işlem girişi yapılamaz.", "İşlem tutarı sıfır olamaz.", "Geçerli bir işlem tipi seçilmelidir.", "Açıklama 500 karakterden uzun olamaz."],
            Errors(v, new WalletTransactionDto { TransactionDate = DateTime.Now.AddHours(1), Type = (WalletTransactionType)5, Description = new string('a', 501) }));
    }
}
