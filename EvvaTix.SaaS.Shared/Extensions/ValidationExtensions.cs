using System.Text.RegularExpressions;
using FluentValidation;

namespace EvvaTix.SaaS.Shared.Extensions;

/// <summary>
/// Format rules shared by the validators. An empty value passes, so NotEmpty alone reports it.
/// </summary>
public static class ValidationExtensions
{
    public static IRuleBuilderOptions<T, string?> IsValidEmail<T>(this IRuleBuilder<T, string?> ruleBuilder)
    {
        return ruleBuilder.Must(v => string.IsNullOrEmpty(v) || Regex.IsMatch(v, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            .WithMessage("Geçerli bir e-posta adresi giriniz.");
    }

    // Spaces, dashes and parentheses are ignored; 10-15 digits with an optional leading +.
    public static IRuleBuilderOptions<T, string?> IsValidPhone<T>(this IRuleBuilder<T, string?> ruleBuilder)
    {
        return ruleBuilder.Must(v => string.IsNullOrEmpty(v) || Regex.IsMatch(Regex.Replace(v, @"[\s()-]", ""), @"^\+?\d{10,15}$"))
            .WithMessage("Geçerli bir telefon numarası giriniz.");
    }

    public static IRuleBuilderOptions<T, string?> IsValidVergiNo<T>(this IRuleBuilder<T, string?> ruleBuilder)
    {
        return ruleBuilder.Must(v => string.IsNullOrEmpty(v) || IsVergiNo(v)).WithMessage("Geçersiz Vergi No.");
    }

    public static IRuleBuilderOptions<T, string?> IsValidTCKimlik<T>(this IRuleBuilder<T, string?> ruleBuilder)
    {
        return ruleBuilder.Must(v => string.IsNullOrEmpty(v) || IsTCKimlik(v)).WithMessage("Geçersiz TC Kimlik No.");
    }

    // 10 digits; the last is the check digit computed from the first nine.
    private static bool IsVergiNo(string v)
    {
        if (!Regex.IsMatch(v, @"^\d{10}$")) return false;
        var sum = 0;
        for (var i = 0; i < 9; i++)
        {
            var t = (v[i] - '0' + 9 - i) % 10;
            sum += t == 9 ? 9 : t * (1 << (9 - i)) % 9;
        }
        return (10 - sum % 10) % 10 == v[9] - '0';
    }

    // 11 digits, not starting with 0; digit 10 and digit 11 are check digits.
    private static bool IsTCKimlik(string v)
    {
        if (!Regex.IsMatch(v, @"^[1-9]\d{10}$")) return false;
        int[] d = v.Select(c => c - '0').ToArray();
        var odd = d[0] + d[2] + d[4] + d[6] + d[8];
        var even = d[1] + d[3] + d[5] + d[7];
        return (odd * 7 + even * 9) % 10 == d[9] && d.Take(10).Sum() % 10 == d[10];
    }
}
