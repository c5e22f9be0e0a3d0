using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using EvvaTix.SaaS.Backup.Agent.UI.Converters;

namespace EvvaTix.SaaS.Backup.Agent.UI.Views;

public partial class SettingsView : UserControl
{
    /// <summary>Loads the settings page XAML.</summary>
    public SettingsView()
    {
        // The converters come first: the page's static resources are looked up while it loads.
        Resources.MergedDictionaries.Add(CreateConverterResources());
        // Loads the paired XAML layout; named controls stay null until this runs.
        InitializeComponent();
    }

    /// <summary>Converters the page's bindings look up by key.</summary>
    internal static ResourceDictionary CreateConverterResources() => new ResourceDictionary
    {
        ["BoolToStatusTextConverter"] = new BoolToStatusTextConverter(),
        ["EnumToDescriptionConverter"] = new EnumToDescriptionConverter(),
        ["TargetTypeToIconConverter"] = new TargetTypeToIconConverter(),
        ["TargetTypeToTooltipConverter"] = new TargetTypeToTooltipConverter(),
        ["TargetTypeToWatermarkConverter"] = new TargetTypeToWatermarkConverter()
    };

    /// <summary>Item template that shows an enum value through its description.</summary>
    internal FuncDataTemplate<object> CreateEnumDescriptionTemplate() =>
        new FuncDataTemplate<object>((_, _) => new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding
            {
                Converter = this.FindResource("EnumToDescriptionConverter") as IValueConverter
            }
        });
}
