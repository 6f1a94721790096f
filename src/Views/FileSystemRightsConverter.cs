/*
 * Converts a boxed FileSystemRights value to the first element of the label pair that
 * PermissionMapper.GetRightsLabel returns. Null becomes an empty string. The conversion is
 * one-way.
 */
using System.Globalization;
using System.Windows.Data;

namespace Views;

public sealed class FileSystemRightsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value != null)
        {
            // The unboxing cast needs the bound value to be a FileSystemRights or its underlying
            // integer type; any other type throws InvalidCastException.
            return PermissionMapper.GetRightsLabel((System.Security.AccessControl.FileSystemRights)value).Item1;
        }
        return string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Binding.DoNothing leaves the source untouched, so edits to the label never write back a
        // rights value.
        return Binding.DoNothing;
    }
}
