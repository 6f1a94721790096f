using System.Globalization;

namespace PermissionsReporter.Core.Utility;

/// <summary>
/// Date and time display helpers.
/// </summary>
public static class DateTimeHelper
{
    /// <summary>
    /// An elapsed time as hours, minutes and seconds (e.g. 01:02:03); days, when there are any,
    /// come first (e.g. 2.01:02:03).
    /// </summary>
    public static string TimeSpanShortFormat(TimeSpan elapsed)
    {
        return elapsed.Days > 0
            ? elapsed.ToString(@"d\.hh\:mm\:ss", CultureInfo.InvariantCulture)
            : elapsed.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
    }
}
