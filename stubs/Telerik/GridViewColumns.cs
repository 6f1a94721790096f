// Stand-in for Telerik UI for WPF grid columns (Telerik.Windows.Controls.GridViewColumn, GridViewDataColumn,
// GridViewToggleRowDetailsColumn, GridViewColumnCollection, GridViewLength): WPF DataGridColumns with a
// unique name, visibility flag, Telerik-style width and a bound data member.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A grid column. Concrete: its cells show the row item itself through a ContentPresenter.
    /// </summary>
    public class GridViewColumn : DataGridColumn
    {
        private string uniqueName;
        private SortingState sortingState;

        public GridViewColumn()
        {
            ColumnFilterDescriptor = new ColumnFilterDescriptor(this);
        }

        /// <summary>
        /// Key of the column in saved layouts and in <see cref="GridViewColumnCollection"/>'s string indexer.
        /// Falls back to the bound member name when not set.
        /// </summary>
        public string UniqueName
        {
            get { return string.IsNullOrEmpty(uniqueName) ? DefaultUniqueName : uniqueName; }
            set { uniqueName = value; }
        }

        protected virtual string DefaultUniqueName
        {
            get { return null; }
        }

        public bool IsVisible
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public new GridViewLength Width
        {
            get { return GridViewLength.FromDataGridLength(base.Width); }
            set { base.Width = value.ToDataGridLength(); }
        }

        /// <summary>
        /// Sort state shown in the header; kept by the column so it survives a new ItemsSource.
        /// </summary>
        public SortingState SortingState
        {
            get { return sortingState; }
            set
            {
                sortingState = value;
                SortDirection = value == SortingState.Ascending ? ListSortDirection.Ascending
                    : value == SortingState.Descending ? ListSortDirection.Descending
                    : (ListSortDirection?)null;
            }
        }

        public ColumnFilterDescriptor ColumnFilterDescriptor { get; private set; }

        public void ClearFilters()
        {
            // Only the IsActive flag is reset here, while Telerik's ClearFilters also removes the
            // distinct-value and field filters that a column's filter descriptor holds.
            ColumnFilterDescriptor.Clear();
        }

        /// <summary>
        /// Name of the member used for sorting and grouping by this column.
        /// </summary>
        internal virtual string GetSortMemberName()
        {
            return SortMemberPath;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var presenter = new ContentPresenter();
            presenter.SetBinding(ContentPresenter.ContentProperty, new Binding());
            return presenter;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            // Editing shows the same display element, so in this stub a GridViewDataColumn in edit
            // mode keeps its TextBlock and offers no editor, unlike Telerik, whose data column
            // edits a text member in a TextBox.
            return GenerateElement(cell, dataItem);
        }
    }

    /// <summary>
    /// A column bound to one member of the row item through <see cref="DataMemberBinding"/>.
    /// </summary>
    public class GridViewDataColumn : GridViewColumn
    {
        private BindingBase dataMemberBinding;

        public BindingBase DataMemberBinding
        {
            get { return dataMemberBinding; }
            set
            {
                dataMemberBinding = value;
                string member = GetDataMemberName();
                if (string.IsNullOrEmpty(SortMemberPath) && !string.IsNullOrEmpty(member))
                {
                    SortMemberPath = member;
                }
            }
        }

        /// <summary>
        /// Type of the bound member (set for generated columns).
        /// </summary>
        public Type DataType { get; set; }

        /// <summary>
        /// The path of the bound member, e.g. "Directory" for {Binding Directory}.
        /// </summary>
        public string GetDataMemberName()
        {
            return (dataMemberBinding as Binding)?.Path?.Path;
        }

        protected override string DefaultUniqueName
        {
            get { return GetDataMemberName(); }
        }

        internal override string GetSortMemberName()
        {
            return string.IsNullOrEmpty(SortMemberPath) ? GetDataMemberName() : SortMemberPath;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            if (dataMemberBinding == null)
            {
                return base.GenerateElement(cell, dataItem);
            }

            var text = new TextBlock { Margin = new Thickness(4, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center };
            text.SetBinding(TextBlock.TextProperty, dataMemberBinding);
            return text;
        }
    }

    /// <summary>
    /// A column of toggle buttons that show and hide each row's details.
    /// </summary>
    public class GridViewToggleRowDetailsColumn : GridViewColumn
    {
        public GridViewToggleRowDetailsColumn()
        {
            CanUserSort = false;
            IsReadOnly = true;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var toggle = new ToggleButton { Content = "+", MinWidth = 18, Focusable = false };
            toggle.SetBinding(ToggleButton.IsCheckedProperty, new Binding("DetailsVisibility")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridRow), 1),
                Converter = DetailsVisibilityConverter.Instance,
                Mode = BindingMode.TwoWay,
            });
            return toggle;
        }

        private sealed class DetailsVisibilityConverter : IValueConverter
        {
            internal static readonly DetailsVisibilityConverter Instance = new DetailsVisibilityConverter();

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value is Visibility visibility && visibility == Visibility.Visible;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value is bool isChecked && isChecked ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }

    /// <summary>
    /// Filter state of a column. The stand-in grid has no filtering UI, so a filter is only active
    /// when code marks it so; ClearFilters resets it.
    /// </summary>
    public class ColumnFilterDescriptor
    {
        internal ColumnFilterDescriptor(GridViewColumn column)
        {
            Column = column;
        }

        public GridViewColumn Column { get; private set; }

        public bool IsActive { get; set; }

        internal void Clear()
        {
            IsActive = false;
        }
    }

    /// <summary>
    /// The grid's columns, with lookup by <see cref="GridViewColumn.UniqueName"/>. The owning grid keeps it
    /// in step with DataGrid.Columns.
    /// </summary>
    public class GridViewColumnCollection : ObservableCollection<GridViewColumn>
    {
        public GridViewColumn this[string uniqueName]
        {
            get { return this.FirstOrDefault(c => string.Equals(c.UniqueName, uniqueName, StringComparison.Ordinal)); }
        }

        /// <summary>
        /// Replaces the contents with one Reset notification.
        /// </summary>
        internal void ResetTo(IEnumerable<GridViewColumn> columns)
        {
            CheckReentrancy();
            Items.Clear();
            foreach (GridViewColumn column in columns)
            {
                Items.Add(column);
            }
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    public enum GridViewLengthUnitType
    {
        Auto,
        Pixel,
        SizeToCells,
        SizeToHeader,
        Star,
    }

    /// <summary>
    /// Column width as Telerik spells it (like DataGridLength). A data contract so saved layouts can hold it.
    /// </summary>
    [DataContract(Name = "GridViewLength", Namespace = "http://schemas.telerik.com/2008/xaml/presentation")]
    public struct GridViewLength : IEquatable<GridViewLength>
    {
        [DataMember(Name = "Value", Order = 0)]
        private double value;

        [DataMember(Name = "UnitType", Order = 1)]
        private GridViewLengthUnitType unitType;

        public GridViewLength(double pixels)
            : this(pixels, GridViewLengthUnitType.Pixel)
        {
        }

        public GridViewLength(double value, GridViewLengthUnitType unitType)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                throw new ArgumentException("Width must be a finite number.", nameof(value));
            }

            this.value = unitType == GridViewLengthUnitType.Pixel || unitType == GridViewLengthUnitType.Star ? value : 1.0;
            this.unitType = unitType;
        }

        public static GridViewLength Auto
        {
            get { return new GridViewLength(1.0, GridViewLengthUnitType.Auto); }
        }

        public static GridViewLength SizeToCells
        {
            get { return new GridViewLength(1.0, GridViewLengthUnitType.SizeToCells); }
        }

        public static GridViewLength SizeToHeader
        {
            get { return new GridViewLength(1.0, GridViewLengthUnitType.SizeToHeader); }
        }

        public double Value
        {
            get { return value; }
        }

        public GridViewLengthUnitType UnitType
        {
            get { return unitType; }
        }

        public bool IsAbsolute
        {
            get { return unitType == GridViewLengthUnitType.Pixel; }
        }

        public bool IsAuto
        {
            get { return unitType == GridViewLengthUnitType.Auto; }
        }

        public bool IsStar
        {
            get { return unitType == GridViewLengthUnitType.Star; }
        }

        public static implicit operator GridViewLength(double pixels)
        {
            return new GridViewLength(pixels);
        }

        public static bool operator ==(GridViewLength left, GridViewLength right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(GridViewLength left, GridViewLength right)
        {
            return !left.Equals(right);
        }

        public bool Equals(GridViewLength other)
        {
            return unitType == other.unitType && value.Equals(other.value);
        }

        public override bool Equals(object obj)
        {
            return obj is GridViewLength other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(value, unitType);
        }

        public override string ToString()
        {
            switch (unitType)
            {
                case GridViewLengthUnitType.Auto:
                case GridViewLengthUnitType.SizeToCells:
                case GridViewLengthUnitType.SizeToHeader:
                    return unitType.ToString();
                case GridViewLengthUnitType.Star:
                    return value == 1.0 ? "*" : value.ToString(CultureInfo.InvariantCulture) + "*";
                default:
                    return value.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Reads the text <see cref="ToString"/> writes ("Auto", "SizeToCells", "SizeToHeader", "2*", "120").
        /// </summary>
        internal static bool TryParse(string text, out GridViewLength length)
        {
            length = Auto;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            text = text.Trim();
            if (Enum.TryParse(text, true, out GridViewLengthUnitType named) && !char.IsDigit(text[0])
                && named != GridViewLengthUnitType.Pixel && named != GridViewLengthUnitType.Star)
            {
                length = new GridViewLength(1.0, named);
                return true;
            }

            bool star = text.EndsWith("*", StringComparison.Ordinal);
            string number = star ? text.Substring(0, text.Length - 1) : text;
            double value = 1.0;
            if ((number.Length > 0 || !star)
                && !double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return false;
            }

            if (double.IsNaN(value) || double.IsInfinity(value) || value < 0)
            {
                return false;
            }

            length = new GridViewLength(value, star ? GridViewLengthUnitType.Star : GridViewLengthUnitType.Pixel);
            return true;
        }

        internal DataGridLength ToDataGridLength()
        {
            switch (unitType)
            {
                case GridViewLengthUnitType.Pixel:
                    return new DataGridLength(value, DataGridLengthUnitType.Pixel);
                case GridViewLengthUnitType.Star:
                    return new DataGridLength(value, DataGridLengthUnitType.Star);
                case GridViewLengthUnitType.SizeToCells:
                    return DataGridLength.SizeToCells;
                case GridViewLengthUnitType.SizeToHeader:
                    return DataGridLength.SizeToHeader;
                default:
                    return DataGridLength.Auto;
            }
        }

        internal static GridViewLength FromDataGridLength(DataGridLength length)
        {
            switch (length.UnitType)
            {
                case DataGridLengthUnitType.Pixel:
                    // A column the user resized reports its actual width as the value.
                    return new GridViewLength(length.Value, GridViewLengthUnitType.Pixel);
                case DataGridLengthUnitType.Star:
                    return new GridViewLength(length.Value, GridViewLengthUnitType.Star);
                case DataGridLengthUnitType.SizeToCells:
                    return SizeToCells;
                case DataGridLengthUnitType.SizeToHeader:
                    return SizeToHeader;
                default:
                    return Auto;
            }
        }
    }
}
