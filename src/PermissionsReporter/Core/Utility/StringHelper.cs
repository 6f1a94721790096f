/*
 * Splits a PascalCase or acronym-heavy identifier into words separated by spaces. Empty or
 * whitespace-only input returns an empty string.
 */
namespace PermissionsReporter.Core.Utility
{
  public static class StringHelper
  {
    public static string Sentencify(string value)
    {
      if (string.IsNullOrWhiteSpace(value))
        return string.Empty;
      string[] strArray = new string[value.Length];
      // A space goes before an upper-case letter that starts the string, follows a lower-case
      // letter, or ends an acronym before a lower-case letter, so "HTTPServer" becomes "HTTP
      // Server".
      for (var index = 0; index < value.Length; ++index)
        strArray[index] = (char.IsUpper(value[index]) && (index == 0 || !char.IsUpper(value[index - 1]) || index != value.Length - 1 && !char.IsUpper(value[index + 1])) ? " " : string.Empty) + value[index];
      return string.Join(string.Empty, strArray).TrimStart(' ');
    }
  }
}
