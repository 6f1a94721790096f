/*
 * Lets bindings show DateTime.MinValue as blank: Convert turns that value, and anything that is
 * not a DateTime, into null, and ConvertBack turns null back into DateTime.MinValue.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Views;

public sealed class DateTimeMinValueConverter : IValueConverter
{
    public DateTimeMinValueConverter()
    {
    }
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is DateTime date)
        {
            return date == DateTime.MinValue ? null : value;
        }
        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value ?? DateTime.MinValue;
    }
}
