using System.Collections.Generic;

/// <summary>
/// Lookup table of translated values
/// </summary>
public static class LookupMap
{
    /// <summary>
    /// The translation entries
    /// </summary>
    public static readonly Dictionary<string, string> Translations = new Dictionary<string, string>
    {
        [ResourceStringLoader.GetString(401205891)] = ResourceStringLoader.GetString(401205606),
        [ResourceStringLoader.GetString(401205573)] = ResourceStringLoader.GetString(401205552),
        [ResourceStringLoader.GetString(401205551)] = ResourceStringLoader.GetString(401205507),
        [ResourceStringLoader.GetString(401205735)] = ResourceStringLoader.GetString(401205712),
        [ResourceStringLoader.GetString(401205709)] = ResourceStringLoader.GetString(401205693),
        [ResourceStringLoader.GetString(401205677)] = ResourceStringLoader.GetString(401205635),
        [ResourceStringLoader.GetString(401205345)] = ResourceStringLoader.GetString(401205332),
        [ResourceStringLoader.GetString(401205339)] = ResourceStringLoader.GetString(401205307),
        [ResourceStringLoader.GetString(401205275)] = ResourceStringLoader.GetString(401205476),
        [ResourceStringLoader.GetString(401205441)] = ResourceStringLoader.GetString(401205425),
        [ResourceStringLoader.GetString(401205409)] = ResourceStringLoader.GetString(401205395),
        [ResourceStringLoader.GetString(401205389)] = ResourceStringLoader.GetString(401200998),
        [ResourceStringLoader.GetString(401136652)] = ResourceStringLoader.GetString(401133745),
        [ResourceStringLoader.GetString(401200987)] = ResourceStringLoader.GetString(401200951),
        [ResourceStringLoader.GetString(401200931)] = ResourceStringLoader.GetString(401200925),
        [ResourceStringLoader.GetString(401200911)] = ResourceStringLoader.GetString(401201124),
        [ResourceStringLoader.GetString(401201117)] = ResourceStringLoader.GetString(401201099),
        [ResourceStringLoader.GetString(401201057)] = ResourceStringLoader.GetString(401201052),
        [ResourceStringLoader.GetString(401201035)] = ResourceStringLoader.GetString(401200763),
        [ResourceStringLoader.GetString(401200747)] = ResourceStringLoader.GetString(401200711),
        [ResourceStringLoader.GetString(401200691)] = ResourceStringLoader.GetString(401200665),
        [ResourceStringLoader.GetString(401200871)] = ResourceStringLoader.GetString(401200855),
        [ResourceStringLoader.GetString(401200839)] = ResourceStringLoader.GetString(401200830),
        [ResourceStringLoader.GetString(401200785)] = ResourceStringLoader.GetString(401200782),
        [ResourceStringLoader.GetString(401200487)] = ResourceStringLoader.GetString(401200466),
        [ResourceStringLoader.GetString(401200457)] = ResourceStringLoader.GetString(401200442),
        [ResourceStringLoader.GetString(401200407)] = ResourceStringLoader.GetString(401200392),
        [ResourceStringLoader.GetString(401200621)] = ResourceStringLoader.GetString(401200606),
        [ResourceStringLoader.GetString(401200587)] = ResourceStringLoader.GetString(401200559),
        [ResourceStringLoader.GetString(401200515)] = ResourceStringLoader.GetString(401200231),
        [ResourceStringLoader.GetString(401200219)] = ResourceStringLoader.GetString(401200182),
        [ResourceStringLoader.GetString(401200173)] = ResourceStringLoader.GetString(401200147)
    };
}
