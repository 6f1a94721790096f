/*
 * Displays an enum value through the helper's description lookup, as a one-way converter.
 */
using System;
using System.Windows.Data;
using PermissionsReporter.Core.Utility;

namespace Permissions.Views;

public sealed class EnumDescriptionConverter : IValueConverter
{
    object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // A non-enum value reaches the helper as null through the as cast.
        return EnumHelper.GetEnumDescription(value as Enum, false);
    }

    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // DoNothing leaves the bound source untouched when the view changes.
        return Binding.DoNothing;
    }
}
