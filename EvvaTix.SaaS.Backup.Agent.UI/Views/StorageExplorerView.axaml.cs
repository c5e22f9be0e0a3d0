/*
 * Builds the storage explorer view. It watches its own size and switches the view model's compact
 * mode on or off. It also gives the dumps list rows that are built in code. Each row has an icon,
 * then the item's name and formatted size side by side.
 */
using System;
using Avalonia.Controls;
using Avalonia;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using EvvaTix.SaaS.Backup.Agent.UI.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Avalonia.Controls.Templates;
namespace EvvaTix.SaaS.Backup.Agent.UI.Views;

public partial class StorageExplorerView : UserControl
{
    public StorageExplorerView()
    {
        InitializeComponent();
        // The callback runs on each bounds change. If the DataContext is not yet a
        // StorageExplorerViewModel, the change is ignored, and compact mode waits for the next
        // resize.
        this.GetObservable(BoundsProperty).Subscribe(bounds =>
        {
            if (DataContext is ViewModels.StorageExplorerViewModel vm)
            {
                // For example, a width of 1000 sets compact mode on, while 1100 or more sets it
                // off.
                vm.IsCompactMode = bounds.Width < 1100;
            }
        });
        // The dumps list takes its rows from BuildStorageItem.
        DatabaseList.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildStorageItem());
    }

    /// <summary>
    /// The template factory ignores the item and returns new controls. The bindings below then
    /// resolve against whatever DataContext the row inherits.
    /// </summary>
    private Control BuildStorageItem()
    {
        var border = new Border
        {
            Padding = new Thickness(4, 2, 4, 2)
        };

        // The Auto column fits the icon, and the star column takes the rest of the row's width.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star))
            }
        };
        border.Child = grid;

        var icon = new PathIcon();
        grid.Children.Add(icon);
        Grid.SetColumn(icon, 0);
        // If the resource is missing or is not a Geometry, Data is null and the icon draws
        // nothing.
        icon.Data = this.FindResource("DatabaseIcon") as Geometry;
        icon.Width = 14;
        icon.Height = 14;
        // This is a fixed color, unlike the text colors, which come from theme resources.
        icon.Foreground = new ImmutableSolidColorBrush(0xFF6264A7);
        icon.Margin = new Thickness(0, 0, 8, 0);
        icon.VerticalAlignment = VerticalAlignment.Center;

        var details = new StackPanel();
        grid.Children.Add(details);
        Grid.SetColumn(details, 1);
        details.Orientation = Orientation.Horizontal;
        details.Spacing = 8;
        details.VerticalAlignment = VerticalAlignment.Center;

        var nameText = new TextBlock();
        details.Children.Add(nameText);
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        // The dynamic resource keeps the text color in step with resource changes at runtime.
        nameText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("PrimaryText"));
        nameText.VerticalAlignment = VerticalAlignment.Center;
        nameText.FontSize = 13;

        var sizeText = new TextBlock();
        details.Children.Add(sizeText);
        sizeText.Bind(TextBlock.TextProperty, new Binding("FormattedSize"));
        sizeText.FontSize = 10;
        sizeText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SecondaryText"));
        sizeText.Opacity = 0.7;
        // Bottom alignment plus a 1-pixel margin set the smaller size text low beside the larger
        // name.
        sizeText.VerticalAlignment = VerticalAlignment.Bottom;
        sizeText.Margin = new Thickness(0, 0, 0, 1);

        return border;
    }
}
