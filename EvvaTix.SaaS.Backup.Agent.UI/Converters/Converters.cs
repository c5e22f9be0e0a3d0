using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;
using EvvaTix.SaaS.Backup.Shared.Enums;

namespace EvvaTix.SaaS.Backup.Agent.UI.Converters;

/// <summary>
/// Shows an enum value through its [Display(Name)] text, or its name when it has none.
/// </summary>
public class EnumToDescriptionConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not Enum e) return value?.ToString();
        var field = e.GetType().GetField(e.ToString());
        return field?.GetCustomAttribute<DisplayAttribute>()?.GetName() ?? e.ToString();
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

/// <summary>
/// The service light and status text colour: a bool is alive (green) or not (red); an AgentStatus
/// has its own colour.
/// </summary>
public class StatusToColorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
    {
        bool alive => Brush.Parse(alive ? "#2ECC71" : "#E74C3C"),
        AgentStatus.Healthy => Brush.Parse("#2ECC71"),
        AgentStatus.Backing => Brush.Parse("#F1C40F"),
        AgentStatus.Paused => Brush.Parse("#3498DB"),
        AgentStatus.Error => Brush.Parse("#E74C3C"),
        _ => Brush.Parse("#95A5A6")
    };

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

/// <summary>
/// Caption of the service button for a running service: a paused service resumes, any other pauses.
/// </summary>
public class StatusToButtonTextConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is AgentStatus.Paused ? "Devam Ettir" : "Duraklat";

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

/// <summary>
/// Caption of the service button from (Status, IsBusy, IsAlive), in the order DashboardViewModel
/// .ToggleServiceStatus acts: busy, then a service that is not alive is started, else paused/resumed.
/// </summary>
public class BusyToTextConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        if (values.Count > 1 && values[1] is true) return "İşleniyor...";
        if (values.Count > 2 && values[2] is false) return "Servisi Başlat";
        return new StatusToButtonTextConverter().Convert(values.Count > 0 ? values[0] : null, targetType, parameter, culture);
    }
}

/// <summary>
/// "#RRGGBB" text to a brush; text that is not a colour gives no brush.
/// </summary>
public class HexToBrushConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is string hex && Color.TryParse(hex, out var color) ? new SolidColorBrush(color) : null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

public class BooleanNegationConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is bool b ? !b : value;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is bool b ? !b : value;
}

/// <summary>
/// Background of a result badge (white text on it): green for success, red for failure.
/// </summary>
public class SuccessBgConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => Brush.Parse(value is true ? "#27AE60" : "#E74C3C");

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

public class BoolToStatusTextConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is true ? "Aktif" : "Pasif";

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

/// <summary>
/// The icon of a backup target, taken from the application's geometry resources.
/// </summary>
public class TargetTypeToIconConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var key = value switch
        {
            BackupTargetType.Network => "FolderIcon",
            BackupTargetType.Cloud => "SyncIcon",
            _ => "StorageIcon"
        };
        return Application.Current?.TryFindResource(key, out var geometry) == true ? geometry : null;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

public class TargetTypeToTooltipConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
    {
        BackupTargetType.Network => "Yedekler ağ paylaşımındaki klasöre yazılır",
        BackupTargetType.Cloud => "Yedekler bulut depolamaya gönderilir",
        _ => "Yedekler bu bilgisayardaki klasöre yazılır"
    };

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

public class TargetTypeToWatermarkConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
    {
        BackupTargetType.Network => @"\\sunucu\paylasim\yedekler",
        BackupTargetType.Cloud => "Bulut hedefi için yol gerekmez",
        _ => @"C:\Yedekler"
    };

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
