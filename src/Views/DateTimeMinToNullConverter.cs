/*
 * Converts a DateTime equal to DateTime.MinValue, or any non-DateTime value, to null for binding,
 * and turns a null coming back into DateTime.MinValue, so MinValue stands for an empty date.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Views;

public sealed class DateTimeMinToNullConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is DateTime dateTime)
        {
            return dateTime == DateTime.MinValue ? null : value;
        }
        return null;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value ?? DateTime.MinValue;
    }
}
