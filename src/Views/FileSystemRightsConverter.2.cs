/*
 * A one-way WPF converter that shows a FileSystemRights value as the first tuple item from
 * BrushHelper.StandardFileSystemRights.
 */
using System;
using System.Globalization;
using System.Security.AccessControl;
using System.Windows.Data;

namespace Views;

public sealed class FileSystemRightsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null gives an empty string; any other value is cast straight to FileSystemRights.
        return value != null ? (object)BrushHelper.StandardFileSystemRights((FileSystemRights)value).Item1 : string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return Binding.DoNothing;
    }
}
