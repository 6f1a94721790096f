/*
 * Decides whether an account name is excluded by testing it against a set of exact names and then
 * a list of prefixes. Both lists are loaded as resource strings when the class is first used. Both
 * tests are ordinal and case-sensitive.
 */
using System;
using System.Collections.Generic;

public static class ExcludedAccountFilter
{
    /// <summary>
    /// Uses the default string comparer, so lookup is exact and case-sensitive; duplicates among
    /// the loaded strings collapse into one entry.
    /// </summary>
    public static readonly HashSet<string> ExactExcludedNames = new()
    {
        ResourceStringLoader.GetString(401122181),
        ResourceStringLoader.GetString(401122187),
        ResourceStringLoader.GetString(401121913),
        ResourceStringLoader.GetString(401122310),
        ResourceStringLoader.GetString(401122548),
        ResourceStringLoader.GetString(401121903),
        ResourceStringLoader.GetString(401121885),
        ResourceStringLoader.GetString(401121859),
        ResourceStringLoader.GetString(401121841),
        ResourceStringLoader.GetString(401121831),
        ResourceStringLoader.GetString(401121813),
        ResourceStringLoader.GetString(401121819),
        ResourceStringLoader.GetString(401121801),
        ResourceStringLoader.GetString(401122047),
        ResourceStringLoader.GetString(401122028),
        ResourceStringLoader.GetString(401122013),
        ResourceStringLoader.GetString(401121986),
        ResourceStringLoader.GetString(401121971),
        ResourceStringLoader.GetString(401121952),
        ResourceStringLoader.GetString(401122340),
        ResourceStringLoader.GetString(401122448),
        ResourceStringLoader.GetString(401122433),
        ResourceStringLoader.GetString(401121937),
        ResourceStringLoader.GetString(401121923),
        ResourceStringLoader.GetString(401121661),
        ResourceStringLoader.GetString(401121646),
        ResourceStringLoader.GetString(401121625),
    };

    /// <summary>
    /// Prefixes are tried in array order, and the first match ends the search.
    /// </summary>
    public static readonly string[] ExcludedPrefixes =
    {
        ResourceStringLoader.GetString(401121608),
        ResourceStringLoader.GetString(401121593),
        ResourceStringLoader.GetString(401121577),
        ResourceStringLoader.GetString(401121561),
        ResourceStringLoader.GetString(401121545),
        ResourceStringLoader.GetString(401121785),
    };

    /// <summary>
    /// The exact-name set is checked before the prefix loop; name must not be null, because the
    /// loop calls StartsWith on it.
    /// </summary>
    public static bool IsExcludedName(string name)
    {
        if (ExactExcludedNames.Contains(name))
            return true;

        foreach (string prefix in ExcludedPrefixes)
        {
            if (name.StartsWith(prefix, StringComparison.Ordinal))
                return true;
        }

        return false;
    }
}
