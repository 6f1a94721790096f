/// <summary>
/// Produces valid, unique worksheet names for the Excel export.
/// </summary>
/// <remarks>
/// Names are limited to 31 characters and may not contain \ / : ? * [ or ]. Each distinct source name maps to a
/// memoized sanitized name, and collisions against the names already generated are broken by a numeric suffix.
/// </remarks>
public sealed class SheetNameGenerator {
    private const int WorksheetMaxChars = 31;

    /// <summary>
    /// Ordinal: the same source name always gets the name it got first.
    /// </summary>
    private readonly Dictionary<string, string> memo = new(StringComparer.Ordinal);
    /// <summary>
    /// Ignores case, so names differing only in case are treated as collisions and get a suffix.
    /// </summary>
    private readonly HashSet<string> used = new(StringComparer.OrdinalIgnoreCase);

    public SheetNameGenerator() { }

    private static readonly char[] forbidden = [':', '\\', '/', '?', '*', '[', ']'];

    public string GetSafeName(string sourceName) {
        if (memo.TryGetValue(sourceName, out var existing)) {
            return existing;
        }
        var result = Claim(Normalize(sourceName));
        memo[sourceName] = result;
        return result;
    }

    /// <summary>Like GetSafeName, but the given index is appended and room is made for it.</summary>
    public string GetIndexedName(string sourceName, int room) {
        // Not memoized, so each call claims a new name.
        var suffix = $"{ResourceStringLoader.GetString(401144526)}{room}{ResourceStringLoader.GetString(401139618)}";
        var baseName = Normalize(sourceName);
        if (baseName.Length + suffix.Length > WorksheetMaxChars) {
            // The base is cut so the suffix always fits. With a 5-character suffix, at most 26
            // characters of the base remain.
            baseName = baseName[..(WorksheetMaxChars - suffix.Length)].TrimEnd();
        }
        return Claim(baseName + suffix);
    }

    private static string Normalize(string sourceName) {
        var sanitized = sourceName;
        foreach (var ch in SheetNameGenerator.forbidden) {
            sanitized = sanitized.Replace(ch, ' ');
        }
        sanitized = sanitized.Trim();
        if (sanitized.Length > WorksheetMaxChars) {
            sanitized = sanitized[..WorksheetMaxChars].TrimEnd();
        }
        // A name that is empty after cleaning gets a fixed fallback name.
        return sanitized.Length > 0 ? sanitized : ResourceStringLoader.GetString(401139626);
    }

    /// <summary>Returns candidate if unclaimed, otherwise candidate plus a unique suffix.</summary>
    private string Claim(string candidate) {
        if (used.Add(candidate)) {
            return candidate;
        }
        var suffix = 2;
        while (true) {
            var plusSuffix = $"{ResourceStringLoader.GetString(401142245)}{suffix}";
            // Keeps the result within 31 characters by cutting the candidate before the counter is
            // appended. The counter starts at 2 and climbs until a free name is found.
            var unique = (candidate.Length + plusSuffix.Length <= WorksheetMaxChars ? candidate : candidate[..(WorksheetMaxChars - plusSuffix.Length)].TrimEnd()) + plusSuffix;
            if (used.Add(unique)) {
                return unique;
            }
            suffix++;
        }
    }
}
