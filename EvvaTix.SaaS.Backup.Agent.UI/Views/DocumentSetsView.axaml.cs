/*
 * Builds in code the item templates for the view's source-path list, its two enum combo boxes and
 * its day list, then assigns them in the constructor. Each template is a factory called once per
 * item, and bindings with no path bind to the item itself. Path rows pair the path text with a
 * remove button that calls a command on the enclosing UserControl's data context and passes the
 * path. Enum items pass through a converter resource, and day items are two-way checkboxes laid
 * out in a wrap panel.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace EvvaTix.SaaS.Backup.Agent.UI.Views;

public partial class DocumentSetsView : UserControl
{
    public DocumentSetsView()
    {
        // This must run first, because the named controls used below are only set once the markup
        // is loaded.
        InitializeComponent();
        // The item templates are built in code below, and the named lists take them here.
        SourcePathsList.ItemTemplate = new FuncDataTemplate<object>((_, _) => CreatePathItem());
        TargetTypeBox.ItemTemplate = new FuncDataTemplate<object>((_, _) => CreateDescriptionItem());
        ScheduleTypeBox.ItemTemplate = new FuncDataTemplate<object>((_, _) => CreateDescriptionItem());
        DaysList.ItemTemplate = new FuncDataTemplate<object>((_, _) => CreateDayItem());
        DaysList.ItemsPanel = new FuncTemplate<Panel?>(CreateItemsPanel);
    }

    private Control CreatePathItem()
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };

        var pathText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        // An empty Binding binds to the row's DataContext, which is the item, so the item itself
        // is shown as text.
        pathText.Bind(TextBlock.TextProperty, new Binding());
        pathText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("PrimaryText"));
        grid.Children.Add(pathText);

        var removeButton = new Button();
        Grid.SetColumn(removeButton, 1);
        removeButton.Content = "✕";
        // The row's DataContext is the path item, so the command is found by walking up to the
        // enclosing UserControl and reading RemovePathCommand from its DataContext.
        removeButton.Bind(Button.CommandProperty, new Binding("DataContext.RemovePathCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        removeButton.Bind(Button.CommandParameterProperty, new Binding());
        // An alpha byte of 0x00 makes the background fully transparent.
        removeButton.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
        removeButton.Foreground = new ImmutableSolidColorBrush(0xFFD13438u);
        removeButton.FontSize = 14;
        removeButton.FontWeight = FontWeight.Bold;
        grid.Children.Add(removeButton);

        return grid;
    }

    private Control CreateDescriptionItem()
    {
        var text = new TextBlock();
        // The resource is looked up each time an item is built; if it is missing or not an
        // IValueConverter, the binding gets no converter.
        text.Bind(TextBlock.TextProperty, new Binding
        {
            Converter = this.FindResource("EnumToDescriptionConverter") as IValueConverter
        });
        return text;
    }

    /// <summary>
    /// Because it is wrapped in a FuncTemplate, each use creates a new WrapPanel, so the days flow
    /// onto further lines when space runs out.
    /// </summary>
    private Panel CreateItemsPanel()
    {
        return new WrapPanel();
    }

    private Control CreateDayItem()
    {
        var checkBox = new CheckBox();
        checkBox.Bind(ContentControl.ContentProperty, new Binding("DayName"));
        // TwoWay writes the user's checks back into each item's IsSelected.
        checkBox.Bind(CheckBox.IsCheckedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay });
        checkBox.Margin = new Avalonia.Thickness(0, 0, 10, 0);
        checkBox.Bind(CheckBox.ForegroundProperty, new DynamicResourceExtension("PrimaryText"));
        return checkBox;
    }
}
