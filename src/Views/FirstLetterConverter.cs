/*
 * Reduces a bound string to its first character, and gives an empty string for null, empty or
 * non-string values; the conversion works one way only, as ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Views;

public sealed class FirstLetterConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var text = value as string;
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }
        return text.Substring(0, 1);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
