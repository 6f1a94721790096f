namespace PermissionsReporter.Core.Utility;

public static class LanguageUtils
{
    /// <summary>
    /// Runs the action and drops any exception it throws.
    /// </summary>
    public static void IgnoreErrors(Action action)
    {
        try
        {
            action();
        }
        catch (Exception)
        {
            // Deliberately ignored: the caller has nothing better to do with the error.
        }
    }
}
