// Stand-in for MsBox.Avalonia (MessageBox.Avalonia), which is not served here: a plain Avalonia
// window with the icon glyph, the message and the buttons; the clicked button is the result.
using Avalonia.Controls;
using Avalonia.Layout;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;

namespace MsBox.Avalonia;

public static class MessageBoxManager
{
    public static MessageBoxStandard GetMessageBoxStandard(MessageBoxStandardParams p) => new(p);

    public static MessageBoxStandard GetMessageBoxStandard(string title, string text,
        ButtonEnum @enum = ButtonEnum.Ok, Icon icon = Icon.None, WindowIcon? windowIcon = null,
        WindowStartupLocation windowStartupLocation = WindowStartupLocation.CenterScreen)
        => new(new MessageBoxStandardParams
        {
            ContentTitle = title, ContentMessage = text, ButtonDefinitions = @enum, Icon = icon,
            WindowIcon = windowIcon, WindowStartupLocation = windowStartupLocation
        });
}

/// <summary>One message box; each Show call builds a new window and completes when it closes.</summary>
public class MessageBoxStandard
{
    private readonly MessageBoxStandardParams _p;

    public MessageBoxStandard(MessageBoxStandardParams p) => _p = p;

    /// <summary>Shows the box as its own window.</summary>
    public Task<ButtonResult> ShowAsync()
    {
        var (window, result) = Build();
        window.Show();
        return result;
    }

    /// <summary>Shows the box modal over the owner.</summary>
    public async Task<ButtonResult> ShowWindowDialogAsync(Window owner)
    {
        var (window, result) = Build();
        await window.ShowDialog(owner);
        return await result;
    }

    private (Window, Task<ButtonResult>) Build()
    {
        // Closing the window any other way than a button leaves the result None.
        var result = ButtonResult.None;
        var done = new TaskCompletionSource<ButtonResult>();
        var window = new Window
        {
            Title = _p.ContentTitle,
            WindowStartupLocation = _p.WindowStartupLocation,
            MinWidth = _p.MinWidth,
            MinHeight = _p.MinHeight,
            SizeToContent = _p.SizeToContent,
            CanResize = _p.CanResize
        };
        if (_p.WindowIcon != null)
            window.Icon = _p.WindowIcon;
        window.Closed += (_, _) => done.TrySetResult(result);

        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
        var choices = _p.ButtonDefinitions == ButtonEnum.YesNo
            ? new[] { ButtonResult.Yes, ButtonResult.No }
            : new[] { ButtonResult.Ok };
        foreach (var choice in choices)
        {
            var button = new Button { Content = choice.ToString(), MinWidth = 80, HorizontalContentAlignment = HorizontalAlignment.Center };
            button.Click += (_, _) => { result = choice; window.Close(); };
            buttons.Children.Add(button);
        }

        // In this stub the icon is a text glyph, while MsBox.Avalonia draws an icon image;
        // Icon.None gives no glyph and no icon column.
        var glyph = _p.Icon switch { Icon.Info => "ℹ", Icon.Error => "✖", Icon.Question => "?", _ => "" };
        var body = new DockPanel { Margin = new global::Avalonia.Thickness(20), LastChildFill = true };
        DockPanel.SetDock(buttons, Dock.Bottom);
        buttons.Margin = new global::Avalonia.Thickness(0, 16, 0, 0);
        body.Children.Add(buttons);
        if (glyph.Length > 0)
        {
            var icon = new TextBlock { Text = glyph, FontSize = 28, Margin = new global::Avalonia.Thickness(0, 0, 14, 0) };
            DockPanel.SetDock(icon, Dock.Left);
            body.Children.Add(icon);
        }
        body.Children.Add(new SelectableTextBlock { Text = _p.ContentMessage, TextWrapping = global::Avalonia.Media.TextWrapping.Wrap, MaxWidth = 700, VerticalAlignment = VerticalAlignment.Center });
        window.Content = body;
        return (window, done.Task);
    }
}
