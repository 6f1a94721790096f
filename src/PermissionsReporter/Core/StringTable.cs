using System.Globalization;

namespace PermissionsReporter.Core;

/// <summary>
/// Accessor for strings the source refers to by number only. No table ships with the source, so a
/// lookup gives the key itself as text.
/// </summary>
internal static class StringTable
{
    public static string ayd(int key) => key.ToString(CultureInfo.InvariantCulture);
}
