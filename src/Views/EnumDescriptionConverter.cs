/*
 * A one-way WPF converter that turns an enum value into the text from
 * EnumHelper.GetEnumDescription.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using PermissionsReporter.Core.Utility;

namespace Views;

public sealed class EnumDescriptionConverter : IValueConverter
{
    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A value that is not an Enum is passed on as null.
        return EnumHelper.GetEnumDescription(value as Enum);
    }

    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Edits in the UI never flow back to the source.
        return Binding.DoNothing;
    }
}
