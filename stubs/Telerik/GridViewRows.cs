// Stand-in for Telerik UI for WPF grid rows and cells (Telerik.Windows.Controls.RadRowItem,
// Telerik.Windows.Controls.GridView.GridViewRowItem / GridViewRow / GridViewCell / GridViewHeaderCell,
// Telerik.Windows.Controls.TreeListView.TreeListViewRow): WPF DataGridRow / DataGridCell /
// DataGridColumnHeader subclasses; a row's IsExpanded shows or hides its details.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Base row container; Item (the data item) comes from DataGridRow.
    /// </summary>
    public class RadRowItem : DataGridRow
    {
    }
}

namespace Telerik.Windows.Controls.GridView
{
    using Telerik.Windows.Controls;

    public class GridViewRowItem : RadRowItem
    {
    }

    /// <summary>
    /// A grid row. Its template is the standard DataGridRow layout, with cells created as
    /// <see cref="GridViewCell"/>.
    /// </summary>
    public class GridViewRow : GridViewRowItem
    {
        static GridViewRow()
        {
            // Own style key, so the theme's DataGridRow template does not replace the one below.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GridViewRow), new FrameworkPropertyMetadata(typeof(GridViewRow)));
            TemplateProperty.OverrideMetadata(typeof(GridViewRow), new FrameworkPropertyMetadata(CreateRowTemplate()));
            SnapsToDevicePixelsProperty.OverrideMetadata(typeof(GridViewRow), new FrameworkPropertyMetadata(true));
        }

        /// <summary>
        /// True when the row has details it can show (the grid has a details template).
        /// </summary>
        public bool IsExpandable
        {
            get
            {
                return ItemsControl.ItemsControlFromItemContainer(this) is DataGrid grid
                    && (grid.RowDetailsTemplate != null || grid.RowDetailsTemplateSelector != null);
            }
        }

        /// <summary>
        /// Whether the row's details are shown.
        /// </summary>
        public bool IsExpanded
        {
            get { return DetailsVisibility == Visibility.Visible; }
            set { DetailsVisibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        private static ControlTemplate CreateRowTemplate()
        {
            var border = new FrameworkElementFactory(typeof(Border), "DGR_Border");
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            border.SetValue(SnapsToDevicePixelsProperty, true);

            var grid = new FrameworkElementFactory(typeof(SelectiveScrollingGrid));
            var firstColumn = new FrameworkElementFactory(typeof(ColumnDefinition));
            firstColumn.SetValue(ColumnDefinition.WidthProperty, GridLength.Auto);
            var secondColumn = new FrameworkElementFactory(typeof(ColumnDefinition));
            secondColumn.SetValue(ColumnDefinition.WidthProperty, new GridLength(1.0, GridUnitType.Star));
            var firstRow = new FrameworkElementFactory(typeof(RowDefinition));
            firstRow.SetValue(RowDefinition.HeightProperty, new GridLength(1.0, GridUnitType.Star));
            var secondRow = new FrameworkElementFactory(typeof(RowDefinition));
            secondRow.SetValue(RowDefinition.HeightProperty, GridLength.Auto);
            grid.AppendChild(firstColumn);
            grid.AppendChild(secondColumn);
            grid.AppendChild(firstRow);
            grid.AppendChild(secondRow);

            var cells = new FrameworkElementFactory(typeof(GridViewCellsPresenter));
            cells.SetValue(Grid.ColumnProperty, 1);
            cells.SetValue(ItemsControl.ItemsPanelProperty, new TemplateBindingExtension(ItemsPanelProperty));
            cells.SetValue(SnapsToDevicePixelsProperty, new TemplateBindingExtension(SnapsToDevicePixelsProperty));
            grid.AppendChild(cells);

            var details = new FrameworkElementFactory(typeof(DataGridDetailsPresenter));
            details.SetValue(Grid.ColumnProperty, 1);
            details.SetValue(Grid.RowProperty, 1);
            details.SetBinding(SelectiveScrollingGrid.SelectiveScrollingOrientationProperty, new Binding("AreRowDetailsFrozen")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGrid), 1),
                Converter = DataGrid.RowDetailsScrollingConverter,
                ConverterParameter = SelectiveScrollingOrientation.Vertical,
            });
            details.SetValue(VisibilityProperty, new TemplateBindingExtension(DetailsVisibilityProperty));
            grid.AppendChild(details);

            var header = new FrameworkElementFactory(typeof(DataGridRowHeader));
            header.SetValue(Grid.RowSpanProperty, 2);
            header.SetValue(SelectiveScrollingGrid.SelectiveScrollingOrientationProperty, SelectiveScrollingOrientation.Vertical);
            header.SetBinding(VisibilityProperty, new Binding("HeadersVisibility")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGrid), 1),
                Converter = DataGrid.HeadersVisibilityConverter,
                ConverterParameter = DataGridHeadersVisibility.Row,
            });
            grid.AppendChild(header);

            border.AppendChild(grid);

            var template = new ControlTemplate(typeof(GridViewRow)) { VisualTree = border };
            template.Seal();
            return template;
        }
    }

    /// <summary>
    /// Creates the row's cells as <see cref="GridViewCell"/>.
    /// </summary>
    public class GridViewCellsPresenter : DataGridCellsPresenter
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GridViewCell();
        }
    }

    /// <summary>
    /// A grid cell (keeps the theme's DataGridCell style).
    /// </summary>
    public class GridViewCell : DataGridCell
    {
    }

    /// <summary>
    /// A column header cell (type only; the stand-in grid keeps the standard header presenter).
    /// </summary>
    public class GridViewHeaderCell : DataGridColumnHeader
    {
    }
}

namespace Telerik.Windows.Controls.TreeListView
{
    using Telerik.Windows.Controls.GridView;

    /// <summary>
    /// A row of RadTreeListView; expanding shows the row's details.
    /// </summary>
    public class TreeListViewRow : GridViewRow
    {
    }
}
