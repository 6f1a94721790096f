using System.Runtime.InteropServices;

namespace PermissionsReporter.Core.NativeMethods;

/// <summary>
/// Orders names as Explorer does (digits by value, "2" before "10"), in descending order.
/// </summary>
public sealed class StrCmpLogicalDescendingComparer : IComparer<string?>
{
    [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
    private static extern int StrCmpLogicalW(string psz1, string psz2);

    public int Compare(string? x, string? y) => CompareStrings(x, y);

    /// <summary>
    /// The reverse of the logical order; null sorts after any name.
    /// </summary>
    public static int CompareStrings(string? x, string? y)
    {
        if (x == null || y == null)
            return x == null ? (y == null ? 0 : 1) : -1;

        return StrCmpLogicalW(y, x);
    }
}
