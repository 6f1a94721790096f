/*
 * Accepts a non-empty string with exactly one @, text before it, and after it a dot with text on
 * both sides.
 */
using System.Text.RegularExpressions;

public static partial class EmailValidator
{
    #region Methods
    public static bool IsValidEmail(string address)
    {
        return (string.IsNullOrEmpty(address) == false &&
            EmailRegex().IsMatch(address));
    }

    [GeneratedRegex(@"^[^@]+@[^@]+\.[^@]+$", RegexOptions.IgnoreCase, "en-US")]
    private static partial Regex EmailRegex();
    #endregion Methods
}
