/*
 * Builds in code the per-item templates and the items panel that this view exposes as public
 * properties. Each property read returns a new template, and each template creates a fresh control
 * for every item. The controls bind to the item's IsSelected, Name, Size or DayName properties and
 * take their text colours from the PrimaryText and SecondaryText dynamic resources.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace EvvaTix.SaaS.Backup.Agent.UI.Views
{
    public partial class DatabaseSetsView : UserControl
    {
        public DatabaseSetsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both lambda arguments are ignored, so the built controls reach their item only through
        /// the DataContext they inherit.
        /// </summary>
        public IDataTemplate DatabaseItemTemplate => new FuncDataTemplate<object>((_, _) => BuildDatabaseItem());

        public IDataTemplate EnumDescriptionTemplate => new FuncDataTemplate<object>((_, _) => BuildEnumDescription());

        public ITemplate<Panel?> WrapItemsPanel => new FuncTemplate<Panel?>(() => new WrapPanel());

        public IDataTemplate DayItemTemplate => new FuncDataTemplate<object>((_, _) => BuildDayItem());

        private Control BuildDatabaseItem()
        {
            var checkBox = new CheckBox();
            checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay });
            // The command comes from the DataContext of the nearest ListBox ancestor, so toggling
            // a box also runs the list-level ItemSelectionChangedCommand.
            checkBox.Bind(Button.CommandProperty, new Binding("DataContext.ItemSelectionChangedCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ListBox) }
            });
            checkBox.Margin = new Thickness(5);

            // The star column gives the name all spare width, and the Auto column is sized to fit
            // the size text at the right edge.
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            checkBox.Content = grid;

            var nameText = new TextBlock();
            grid.Children.Add(nameText);
            nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
            nameText.FontWeight = FontWeight.Medium;
            // A dynamic resource makes the colour follow later changes to the PrimaryText
            // resource.
            nameText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("PrimaryText"));

            var sizeText = new TextBlock();
            grid.Children.Add(sizeText);
            Grid.SetColumn(sizeText, 1);
            sizeText.Bind(TextBlock.TextProperty, new Binding("Size"));
            sizeText.Margin = new Thickness(15, 0, 0, 0);
            sizeText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SecondaryText"));
            sizeText.FontSize = 11;

            return checkBox;
        }

        private Control BuildEnumDescription()
        {
            var textBlock = new TextBlock();
            // A binding with no path binds to the item itself. If the resource is missing or is
            // not an IValueConverter, the as cast leaves Converter null.
            var binding = new Binding
            {
                Converter = this.FindResource("EnumToDescriptionConverter") as IValueConverter
            };
            textBlock.Bind(TextBlock.TextProperty, binding);
            return textBlock;
        }

        private Control BuildDayItem()
        {
            var checkBox = new CheckBox();
            checkBox.Bind(ContentControl.ContentProperty, new Binding("DayName"));
            checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay });
            // Only a right margin is set, which spaces each day box from the next.
            checkBox.Margin = new Thickness(0, 0, 10, 0);
            checkBox.Bind(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("PrimaryText"));
            return checkBox;
        }
    }
}
