namespace PermissionsReporter.Core.Extensions;

public static class ExtensionMethods
{
    /// <summary>
    /// Compares two sequences item by item, in order; two null sequences are equal, and a null
    /// sequence never equals a non-null one.
    /// </summary>
    public static bool NullRespectingSequenceEqual<T>(this IEnumerable<T>? first, IEnumerable<T>? second)
    {
        if (first == null || second == null)
        {
            return first == null && second == null;
        }

        return first.SequenceEqual(second);
    }
}
