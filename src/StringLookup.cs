using System.Globalization;

/// <summary>
/// Hidden-string accessor of the views that came from another generation of the UI (the main
/// version's is <see cref="ResourceStringLoader"/>). No table ships with the source, so each key
/// yields a placeholder made from the key alone: its number as invariant text.
/// </summary>
public static class StringLookup
{
    public static string Get(int key)
    {
        return key.ToString(CultureInfo.InvariantCulture);
    }

    public static string chd(int key)
    {
        return Get(key);
    }

    public static string ux(int key)
    {
        return Get(key);
    }

    public static string xi(int key)
    {
        return Get(key);
    }
}
