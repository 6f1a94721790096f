using System;
using System.Windows.Data;

namespace FolderTree
{
	/// <summary>
	/// Converter for the enum
	/// </summary>
	public sealed class EnumDescriptionConverter : IValueConverter
	{
		/// <summary>
		/// Convert method for the converter
		/// </summary>
		/// <param name="value"></param>
		/// <param name="targetType"></param>
		/// <param name="parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Non-enum values, including a null binding value, reach the helper as null through
			// the "as" cast.
			return PermissionsReporter.Core.Utility.EnumHelper.GetEnumDescription(value as Enum, false);
		}

		/// <summary>
		/// Reverse convert method for the enum converter
		/// </summary>
		/// <param name="value"></param>
		/// <param name="targetType"></param>
		/// <param name="parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// One-way only: DoNothing leaves the bound source unchanged.
			return Binding.DoNothing;
		}
	}
}
