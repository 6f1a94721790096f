/*
 * Turns a grid's column collection into a new list that leaves out selection and delete columns,
 * for bindings that want only data columns; any other input gives an empty list, and converting
 * back is not supported.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Data;
using Telerik.Windows.Controls;

namespace Views
{
    public class ExcludeChkDelColumnsConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            var invisisibleColumns = new ObservableCollection<GridViewColumn>();
            if (value is not GridViewColumnCollection columns)
                return invisisibleColumns;
            
            foreach (var column in columns)
            {
                // Columns are matched by the simple name of their runtime type, so a subclass with
                // a different name is kept.
                if (!column.GetType().Name.Equals("GridViewSelectColumn") && !column.GetType().Name.Equals("GridViewDeleteColumn"))
                {
                    invisisibleColumns.Add(column);
                }
            }

            return invisisibleColumns;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
