using System.Threading.Tasks;

namespace EvvaTix.SaaS.Backup.Agent.UI.Services;

/// <summary>
/// Message boxes the view models show. Each call completes when the box is closed.
/// </summary>
public interface IDialogService
{
    Task ShowInfoAsync(string title, string message, double width = 450, double height = 150, bool markdown = false);
    Task ShowErrorAsync(string title, string message, double width = 450, double height = 150, bool markdown = false);
    /// <summary>True only when the user answers Yes.</summary>
    Task<bool> ShowConfirmAsync(string title, string message, double width = 450, double height = 150, bool markdown = false);
}
