using System.Globalization;

/// <summary>
/// Accessor for the program's hidden strings. The table behind the numeric keys does not ship with
/// the source, so each key yields a placeholder made from the key alone: its number as invariant
/// text. Nothing is looked up or decoded.
/// </summary>
public static class ResourceStringLoader
{
    public static string GetString(int key)
    {
        return key.ToString(CultureInfo.InvariantCulture);
    }
}
