/*
 * One-way binding converter that turns a FileSystemRights value into the first item of what
 * PermissionsItem.fyg returns, or an empty string for null; converting back leaves the source
 * unchanged.
 */
using System;
using System.Globalization;
using System.Security.AccessControl;
using System.Windows.Data;
using PermissionsReporter.Model;

namespace Permissions.Views;

public sealed class FileSystemRightsConverter : IValueConverter
{
	public FileSystemRightsConverter()
	{
	}

	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if (value != null)
		{
			return PermissionsItem.fyg((FileSystemRights)value).Item1;
		}
		return string.Empty;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		return Binding.DoNothing;
	}
}
