/*
 * Shows DateTime.MinValue, or any non-date input, as null in a binding and maps null back to
 * MinValue.
 */
using System;
using System.Windows.Data;

namespace Permissions.Views;

public sealed class DateTimeMinToNullConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is DateTime d)
        {
            return d == DateTime.MinValue ? null : value;
        }

        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Any non-null value is returned unchanged.
        return value ?? DateTime.MinValue;
    }
}
