/*
 * Turns DateTime.MinValue, or any non-DateTime value, into null so an unset date shows empty, and
 * turns null back into MinValue. Example: MinValue becomes null, then MinValue again; any other
 * date passes through both ways unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Views
{
	public sealed class NullIfMinDateConverter : global::System.Windows.Data.IValueConverter
	{
		public NullIfMinDateConverter()
		{
		}

		public object Convert(object value, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
		{
			if (value is DateTime)
			{
				DateTime dateTime = (DateTime)value;
				if (!(dateTime == DateTime.MinValue))
				{
					return value;
				}
				return null;
			}
			return null;
		}

		public object ConvertBack(object value, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
		{
			return value ?? DateTime.MinValue;
		}
	}
}
