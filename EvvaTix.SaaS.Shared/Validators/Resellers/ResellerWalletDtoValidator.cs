/*
 * Checks that a reseller wallet DTO names a reseller and a currency and carries a balance.
 * ValidateValue re-runs the rules for one named property and yields their messages.
 */
using System;
using System.Linq;
using FluentValidation;
using EvvaTix.SaaS.Shared.DTOs.Resellers;

namespace EvvaTix.SaaS.Shared.Validators.Resellers
{
    public class ResellerWalletDtoValidator : AbstractValidator<ResellerWalletDto>
    {
        public ResellerWalletDtoValidator()
        {
            RuleFor(x => x.ResellerId).NotEmpty().WithMessage("Cüzdanın bir bayiye atanması zorunludur.");
            RuleFor(x => x.CurrencyId).NotEmpty().WithMessage("Cüzdan için geçerli bir para birimi (Currency) seçilmelidir.");
            // Only null is rejected, so zero and negative balances pass.
            RuleFor(x => x.Balance).NotNull().WithMessage("Bakiye alanı boş bırakılamaz.");
        }
        
        /// <summary>
        /// Casts to ResellerWalletDto, so a model of another type throws; a valid result gives an
        /// empty array.
        /// </summary>
        public Func<object, string, System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>>> ValidateValue => async (model, propertyName) =>
        {
            var result = await ValidateAsync(ValidationContext<ResellerWalletDto>.CreateWithOptions((ResellerWalletDto)model, x => x.IncludeProperties(propertyName)));
            if (result.IsValid) return Array.Empty<string>();
            return result.Errors.Select(e => e.ErrorMessage);
        };
    }
}
