/*
 * Checks a reseller DTO against FluentValidation rules built once in the constructor, and exposes
 * ValidateValue so one named property can be re-checked alone, returning only its error messages.
 * The tax number must be 10 or 11 characters long. A 10-character value then goes through
 * IsValidVergiNo and an 11-character one through IsValidTCKimlik; each When applies only to the
 * validator just before it, so the other checks on that property still run. A 9-character value
 * fails the length check, and neither extension runs.
 */
using System;
using System.Linq;
using FluentValidation;
using EvvaTix.SaaS.Shared.DTOs.Resellers;
using EvvaTix.SaaS.Shared.Enums;
using EvvaTix.SaaS.Shared.Extensions;

namespace EvvaTix.SaaS.Shared.Validators.Resellers
{
    public class ResellerDtoValidator : AbstractValidator<ResellerDto>
    {
        public ResellerDtoValidator()
        {
            // Bayi Adı Zorunlu
            RuleFor(x => x.Name).NotEmpty().WithMessage("Bayi adı zorunludur.").MaximumLength(200).WithMessage("Bayi adı çok uzun.");
            // Kod Formatı Kısıtı
            RuleFor(x => x.ResellerCode).NotEmpty().WithMessage("Bayi kodu zorunludur.").MinimumLength(3).WithMessage("Bayi kodu en az 3 karakter olmalıdır.").Matches("^[a-zA-Z0-9]*$").WithMessage("Bayi kodu sadece harf ve rakam içerebilir.");
            // Yetkili Kişi
            RuleFor(x => x.AuthorizedPersonName).NotEmpty().WithMessage("Yetkili kişi adı zorunludur.");
            RuleFor(x => x.AuthorizedPersonEmail).NotEmpty().WithMessage("E-posta adresi boş geçilemez.").IsValidEmail();
            RuleFor(x => x.AuthorizedPersonPhone).NotEmpty().WithMessage("Telefon numarası boş geçilemez.").IsValidPhone();
            // Vergi ve Krıtik Bayi Bilgileri
            RuleFor(x => x.TaxNumber).NotEmpty().WithMessage("Vergi / TC No zorunludur.").Must(tax => tax?.Length == 10 || tax?.Length == 11).WithMessage("Vergi No 10, TC No 11 haneli olmalıdır.").IsValidVergiNo().When(x => x.TaxNumber?.Length == 10, ApplyConditionTo.CurrentValidator).IsValidTCKimlik().When(x => x.TaxNumber?.Length == 11, ApplyConditionTo.CurrentValidator);
            RuleFor(x => x.TaxOffice).NotEmpty().WithMessage("Vergi dairesi zorunludur.");
            RuleFor(x => x.BillingTitle).NotEmpty().WithMessage("Fatura unvanı zorunludur.");
            RuleFor(x => x.BillingAddress).NotEmpty().WithMessage("Fatura adresi zorunludur.");
            // Both ends are allowed: 0 and 100 pass, while -1 and 101 fail.
            RuleFor(x => x.FixedCommissionRate).InclusiveBetween(0, 100).WithMessage("Komisyon oranı 0-100 arasında olmalıdır.");
            RuleFor(x => x.ModelType).IsInEnum().WithMessage("Geçerli bir çalışma modeli seçiniz.");
        }
        
        /// <summary>
        /// Casts the model to ResellerDto, so a model of any other type throws. IncludeProperties
        /// keeps only the rules for the named property, and an empty array comes back when they all
        /// pass.
        /// </summary>
        public Func<object, string, System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>>> ValidateValue => async (model, propertyName) =>
        {
            var result = await ValidateAsync(ValidationContext<ResellerDto>.CreateWithOptions((ResellerDto)model, x => x.IncludeProperties(propertyName)));
            if (result.IsValid) return Array.Empty<string>();
            return result.Errors.Select(e => e.ErrorMessage);
        };
    }
}
