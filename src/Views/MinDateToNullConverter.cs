/*
 * Turns DateTime.MinValue, or any value that is not a DateTime, into null for WPF bindings, and
 * turns null back into DateTime.MinValue, so an empty field round-trips as the minimum date.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Views
{
    public sealed class MinDateToNullConverter : IValueConverter
    {
        public object Convert(object a, Type e, object @as, CultureInfo by)
        {
            if (a is DateTime)
            {
                var @do = (DateTime)a;

                if (@do != DateTime.MinValue)
                    return a;
                else
                    return null;
            }
            else
                return null;
        }

        public object ConvertBack(object a, Type e, object @as, CultureInfo by)
        {
            // Any non-null value goes back unchanged, whatever its type.
            return (a ?? DateTime.MinValue);
        }
    }
}
