/*
 * Shows modal message boxes for info, error and yes/no confirmation. Each public method runs its
 * work on the Avalonia UI thread through Dispatcher.UIThread.InvokeAsync, so it can be called from
 * background threads. Each builds a standard box with the icon from GetAppIcon. When a desktop
 * main window exists, the box is shown as a dialog owned by that window; otherwise it is shown as
 * a standalone window. The width and height arguments are minimums, and SizeToContent still lets
 * the box grow to fit its text.
 */
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using EvvaTix.SaaS.Backup.Agent.UI.Helper;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using Avalonia.Threading;

namespace EvvaTix.SaaS.Backup.Agent.UI.Services;
public class DialogService : IDialogService
{
    /// <summary>
    /// Returns null when there is no current application, when the lifetime is not a classic
    /// desktop one, or when no main window is set. In each of these cases the callers fall back to
    /// the ownerless ShowAsync.
    /// </summary>
    private Window? GetMainWindow() =>
        (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;


    /// <summary>
    /// Builds a 64-pixel window icon by filling the "ChronoIcon" StreamGeometry resource with a
    /// fixed brush. Null is returned in every failure case: a missing resource, a resource of
    /// another type, or an exception while parsing or rendering. The boxes then receive a null
    /// WindowIcon.
    /// </summary>
    private WindowIcon? GetAppIcon()
    {
        try
        {
            if (Application.Current?.TryFindResource("ChronoIcon", out var resource) == true)
            {
                if (resource is StreamGeometry geo)
                {
                    var brush = new SolidColorBrush(Color.Parse("#6264A7"));
                    return IconHelper.CreateIconFromGeometry(geo, brush, 64);
                }
            }
        }
        catch { }
        return null;
    }

    /// <summary>
    /// Offers a single Ok button. This is the only one of the three boxes that also sets CanResize
    /// to false. The returned task finishes after the user closes the box, because the dialog task
    /// is awaited inside the dispatched delegate.
    /// </summary>
    public async Task ShowInfoAsync(string title, string message, double width = 450, double height = 150, bool markdown = false)
    {
        await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            var box = MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams
            {
                ContentTitle = title,
                ContentMessage = message,
                Markdown = markdown,
                ButtonDefinitions = ButtonEnum.Ok, Icon = MsBox.Avalonia.Enums.Icon.Info,
                WindowIcon = GetAppIcon(),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                MinWidth = width,
                MinHeight = height,
                SizeToContent = SizeToContent.WidthAndHeight, // Dinamik boyutlanma
                CanResize = false // Pencere boyutunu sabit tutarak buton kesilmesini önle
            });

            var win = GetMainWindow();
            if (win != null)
                await box.ShowWindowDialogAsync(win);
            else
                await box.ShowAsync();
        });
    }
    /// <summary>
    /// Works the same as ShowInfoAsync but with the error icon, and leaves resizing at the library
    /// default.
    /// </summary>
    public async Task ShowErrorAsync(string title, string message, double width = 450, double height = 150, bool markdown = false)
    {
        await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            var box = MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams
            {
                ContentTitle = title,
                ContentMessage = message,
                Markdown = markdown,
                ButtonDefinitions = ButtonEnum.Ok,
                Icon = MsBox.Avalonia.Enums.Icon.Error,
                WindowIcon = GetAppIcon(),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                MinWidth = width,
                MinHeight = height,
                SizeToContent = SizeToContent.WidthAndHeight
            });

            var win = GetMainWindow();
            if (win != null)
                await box.ShowWindowDialogAsync(win);
            else
                await box.ShowAsync();
        });
    }

    /// <summary>
    /// Returns true only for Yes. No, or closing the box in any way that yields another
    /// ButtonResult, gives false.
    /// </summary>
    public async Task<bool> ShowConfirmAsync(string title, string message, double width = 450, double height = 150, bool markdown = false)
    {
        return await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            var box = MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams
            {
                ContentTitle = title,
                ContentMessage = message,
                Markdown = markdown,
                ButtonDefinitions = ButtonEnum.YesNo,
                Icon = MsBox.Avalonia.Enums.Icon.Question,
                WindowIcon = GetAppIcon(),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                MinWidth = width,
                MinHeight = height,
                SizeToContent = SizeToContent.WidthAndHeight
            });

            var win = GetMainWindow();
            // Both show paths return the clicked ButtonResult, so one comparison serves the owned
            // and the ownerless case.
            var result = win != null ? await box.ShowWindowDialogAsync(win) : await box.ShowAsync();
            return result == ButtonResult.Yes;
        });
    }
}
