/*
 * Checks a password change form against the current password passed to the constructor. It reports
 * the first failed rule in ErrorMessage and calls CloseAction with "Success" when every rule
 * passes.
 */
using EvvaTix.SaaS.Backup.Shared.Models;
using ReactiveUI;
using System;
using System.Reactive;

namespace EvvaTix.SaaS.Backup.Agent.UI.ViewModels;

public class PasswordChangeViewModel : ViewModelBase
{
    private string _oldPassword = string.Empty;
    public string OldPassword { get => _oldPassword; set => this.RaiseAndSetIfChanged(ref _oldPassword, value); }

    private string _newPassword = string.Empty;
    public string NewPassword { get => _newPassword; set => this.RaiseAndSetIfChanged(ref _newPassword, value); }

    private string _confirmPassword = string.Empty;
    public string ConfirmPassword { get => _confirmPassword; set => this.RaiseAndSetIfChanged(ref _confirmPassword, value); }

    private string _errorMessage = string.Empty;
    public string ErrorMessage { get => _errorMessage; set => this.RaiseAndSetIfChanged(ref _errorMessage, value); }

    /// <summary>
    /// Set by whoever opens the dialog; when it is null, a successful save only clears the error
    /// message.
    /// </summary>
    public Action<string>? CloseAction { get; set; } 

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }

    public PasswordChangeViewModel(string actualOldPassword)
    {
        SaveCommand = ReactiveCommand.Create(() =>
        {
            // Checks run in order and stop at the first failure. The order is: a wrong old
            // password, then a new password that is blank or shorter than 4 characters ("abc"
            // fails), then a confirmation that does not match.
            if (OldPassword != actualOldPassword)
            {
                ErrorMessage = "Eski parola hatalı!";
                return;
            }

            if (string.IsNullOrWhiteSpace(NewPassword) || NewPassword.Length < 4)
            {
                ErrorMessage = "Yeni parola en az 4 karakter olmalı!";
                return;
            }

            if (NewPassword != ConfirmPassword)
            {
                ErrorMessage = "Yeni parolalar eşleşmiyor!";
                return;
            }

            ErrorMessage = string.Empty;
            CloseAction?.Invoke("Success"); 
        });
    }
}
