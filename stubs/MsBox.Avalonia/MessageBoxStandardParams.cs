// Stand-in for MsBox.Avalonia (MessageBox.Avalonia), which is not served here: the box settings the UI sets.
using Avalonia.Controls;
using MsBox.Avalonia.Enums;

namespace MsBox.Avalonia.Dto;

public class MessageBoxStandardParams
{
    public string ContentTitle { get; set; } = string.Empty;
    public string ContentMessage { get; set; } = string.Empty;
    /// <summary>Accepted for compatibility; the stand-in shows the message as plain text.</summary>
    public bool Markdown { get; set; }
    public ButtonEnum ButtonDefinitions { get; set; } = ButtonEnum.Ok;
    public Icon Icon { get; set; } = Icon.None;
    public WindowIcon? WindowIcon { get; set; }
    public WindowStartupLocation WindowStartupLocation { get; set; } = WindowStartupLocation.CenterScreen;
    public double MinWidth { get; set; }
    public double MinHeight { get; set; }
    public SizeToContent SizeToContent { get; set; } = SizeToContent.WidthAndHeight;
    public bool CanResize { get; set; }
}
