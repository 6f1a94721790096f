/*
 * Splits capitalised compound words into space-separated words, keeping runs of capitals together.
 */
namespace PermissionsReporter.Core.Utility;

public static class StringExtensions
{
    public static string Sentencify(this string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        var text = string.Empty;
        for (var i = 0; i < value.Length; i++)
        {
            // A space goes before each capital unless it lies inside a run of capitals; XMLFile
            // becomes XML File, because lowercase follows F.
            text += (!char.IsUpper(value[i]) || (i != 0 && char.IsUpper(value[i - 1]) &&
                                                 (i == value.Length - 1 || char.IsUpper(value[i + 1])))
                ? string.Empty
                : " ") + value[i];
        }

        return text.TrimStart(' ');
    }
}
