using System;
using System.Globalization;
using System.Windows.Data;

namespace Views;

/// <summary>
/// Gives the opposite of a bool, so a control can be enabled while a flag is off.
/// </summary>
public sealed class InverseBooleanConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return !(value is bool flag && flag);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
