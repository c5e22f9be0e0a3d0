/*
 * Checks a wallet transaction DTO: it must belong to a wallet and have a date no more than five
 * minutes ahead. It also needs a non-zero amount, a known type and text fields within their length
 * limits. ValidateValue re-runs the rules for one named property.
 */
using System;
using System.Linq;
using FluentValidation;
using EvvaTix.SaaS.Shared.DTOs.Resellers;
using EvvaTix.SaaS.Shared.Enums;

namespace EvvaTix.SaaS.Shared.Validators.Resellers
{
    public class WalletTransactionDtoValidator : AbstractValidator<WalletTransactionDto>
    {
        public WalletTransactionDtoValidator()
        {
            RuleFor(x => x.WalletId).NotEmpty().WithMessage("İşlemin bir cüzdanla ilişkilendirilmesi zorunludur.");
            // The limit is read at each validation as local time plus five minutes, so a
            // long-lived instance keeps a current limit.
            RuleFor(x => x.TransactionDate).NotEmpty().WithMessage("İşlem tarihi boş bırakılamaz.").LessThanOrEqualTo(x => System.DateTime.Now.AddMinutes(5)).WithMessage("Gelecek bir tarihe işlem girişi yapılamaz.");
            // Both signs pass, for example -50 and 50, so the sign is not limited here; only
            // exactly zero fails.
            RuleFor(x => x.Amount).NotEqual(0).WithMessage("İşlem tutarı sıfır olamaz.");
            RuleFor(x => x.Type).IsInEnum().WithMessage("Geçerli bir işlem tipi seçilmelidir.");
            // A null description passes; only text longer than 500 characters fails.
            RuleFor(x => x.Description).MaximumLength(500).WithMessage("Açıklama 500 karakterden uzun olamaz.");
            
            RuleFor(x => x.TransferDocumentNumber).MaximumLength(100).WithMessage("Belge numarası çok uzun.");
        }
        
        /// <summary>
        /// Casts to WalletTransactionDto, so a model of another type throws; a valid result gives
        /// an empty array.
        /// </summary>
        public Func<object, string, System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>>> ValidateValue => async (model, propertyName) =>
        {
            var result = await ValidateAsync(ValidationContext<WalletTransactionDto>.CreateWithOptions((WalletTransactionDto)model, x => x.IncludeProperties(propertyName)));
            if (result.IsValid) return Array.Empty<string>();
            return result.Errors.Select(e => e.ErrorMessage);
        };
    }
}
