// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.RadPropertyGrid): a Control listing name/value rows
// for its PropertyDefinitions (or for the public properties of Item when it generates them), grouped by GroupName.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Telerik.Windows.Controls.Data.PropertyGrid;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Shows one row per property definition: the display name, then the value (a read-only text for read-only
    /// rows, an editable text box otherwise). Rows whose binding has no Source read from <see cref="Item"/>.
    /// </summary>
    public class RadPropertyGrid : Control
    {
        public static readonly DependencyProperty ItemProperty = DependencyProperty.Register(
            nameof(Item), typeof(object), typeof(RadPropertyGrid), new PropertyMetadata(null, OnLayoutInputChanged));

        public static readonly DependencyProperty AutoGeneratePropertyDefinitionsProperty = DependencyProperty.Register(
            nameof(AutoGeneratePropertyDefinitions), typeof(bool), typeof(RadPropertyGrid), new PropertyMetadata(true, OnLayoutInputChanged));

        private readonly ScrollViewer root;
        private readonly Grid rows;

        public RadPropertyGrid()
        {
            PropertyDefinitions = new PropertyDefinitionCollection();
            PropertyDefinitions.CollectionChanged += (sender, e) => BuildRows();

            rows = new Grid { Margin = new Thickness(4) };
            rows.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            rows.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            root = new ScrollViewer
            {
                Content = rows,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            };
            AddVisualChild(root);
        }

        /// <summary>
        /// The object whose properties are shown.
        /// </summary>
        public object Item
        {
            get { return GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        /// <summary>
        /// When true and <see cref="PropertyDefinitions"/> is empty, rows are made from Item's public properties.
        /// </summary>
        public bool AutoGeneratePropertyDefinitions
        {
            get { return (bool)GetValue(AutoGeneratePropertyDefinitionsProperty); }
            set { SetValue(AutoGeneratePropertyDefinitionsProperty, value); }
        }

        public PropertyDefinitionCollection PropertyDefinitions { get; }

        protected override int VisualChildrenCount
        {
            get { return root == null ? 0 : 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return root;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            root.Measure(constraint);
            return root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        private static void OnLayoutInputChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadPropertyGrid)d).BuildRows();
        }

        private IEnumerable<PropertyDefinition> GetDefinitions()
        {
            if (PropertyDefinitions.Count > 0 || !AutoGeneratePropertyDefinitions || Item == null)
            {
                return PropertyDefinitions;
            }

            return TypeDescriptor.GetProperties(Item).Cast<PropertyDescriptor>()
                .Where(property => property.IsBrowsable)
                .Select(property => new PropertyDefinition
                {
                    DisplayName = property.DisplayName,
                    Binding = new Binding(property.Name) { Mode = property.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay },
                    IsReadOnly = property.IsReadOnly,
                })
                .ToList();
        }

        private void BuildRows()
        {
            rows.Children.Clear();
            rows.RowDefinitions.Clear();
            rows.DataContext = Item;

            List<PropertyDefinition> definitions = GetDefinitions().ToList();
            // Here rows are grouped as soon as any definition has a GroupName. Telerik's
            // RadPropertyGrid groups only when IsGrouped is set.
            bool grouped = definitions.Any(definition => !string.IsNullOrEmpty(definition.GroupName));
            IEnumerable<IGrouping<string, PropertyDefinition>> groups = definitions.GroupBy(definition => grouped ? definition.GroupName ?? string.Empty : string.Empty);
            foreach (IGrouping<string, PropertyDefinition> group in groups)
            {
                if (grouped)
                {
                    var header = new TextBlock { Text = group.Key, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 6, 0, 2) };
                    AddRow(header, null);
                }

                foreach (PropertyDefinition definition in group)
                {
                    var name = new TextBlock { Text = definition.DisplayName, Margin = new Thickness(grouped ? 12 : 0, 2, 12, 2), VerticalAlignment = VerticalAlignment.Center };
                    FrameworkElement value;
                    if (definition.IsReadOnly)
                    {
                        var text = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center };
                        if (definition.Binding != null)
                        {
                            text.SetBinding(TextBlock.TextProperty, definition.Binding);
                        }

                        value = text;
                    }
                    else
                    {
                        // Every editable row gets a plain TextBox, whatever the property type.
                        // Telerik's RadPropertyGrid picks an editor by type, such as a check box
                        // for bool.
                        var box = new TextBox { Margin = new Thickness(0, 1, 0, 1) };
                        if (definition.Binding != null)
                        {
                            box.SetBinding(TextBox.TextProperty, definition.Binding);
                        }

                        value = box;
                    }

                    AddRow(name, value);
                }
            }
        }

        private void AddRow(FrameworkElement first, FrameworkElement second)
        {
            int row = rows.RowDefinitions.Count;
            rows.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(first, row);
            if (second == null)
            {
                Grid.SetColumnSpan(first, 2);
            }
            else
            {
                Grid.SetRow(second, row);
                Grid.SetColumn(second, 1);
                rows.Children.Add(second);
            }

            rows.Children.Add(first);
        }
    }
}
