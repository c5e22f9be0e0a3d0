/*
 * Checks a reseller tier DTO: a reseller must be chosen, the minimum invoice count cannot be
 * negative, and the commission rate must be between 0 and 100 inclusive. ValidateValue re-runs
 * these rules for a single named property.
 */
using System;
using System.Linq;
using FluentValidation;
using EvvaTix.SaaS.Shared.DTOs.Resellers;

namespace EvvaTix.SaaS.Shared.Validators.Resellers
{
    public class ResellerTierDtoValidator : AbstractValidator<ResellerTierDto>
    {
        public ResellerTierDtoValidator()
        {
            RuleFor(x => x.ResellerId).NotEmpty().WithMessage("Bir bayi seçilmesi zorunludur.");
            // Zero passes and -1 fails.
            RuleFor(x => x.MinInvoiceCount).GreaterThanOrEqualTo(0).WithMessage("Minimum fatura sayısı negatif olamaz.");
            RuleFor(x => x.CommissionRate).InclusiveBetween(0, 100).WithMessage("Komisyon oranı %0 ile %100 arasında olmalıdır.");
        }
        
        /// <summary>
        /// Casts to ResellerTierDto, so a model of another type throws; a valid result gives an
        /// empty array.
        /// </summary>
        public Func<object, string, System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>>> ValidateValue => async (model, propertyName) =>
        {
            var result = await ValidateAsync(ValidationContext<ResellerTierDto>.CreateWithOptions((ResellerTierDto)model, x => x.IncludeProperties(propertyName)));
            if (result.IsValid) return Array.Empty<string>();
            return result.Errors.Select(e => e.ErrorMessage);
        };
    }
}
