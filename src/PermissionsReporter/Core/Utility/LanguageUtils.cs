namespace PermissionsReporter.Core.Utility;

public static class LanguageUtils
{
    /// <summary>
    /// Put before names built from type names (settings file and XML element names); empty.
    /// </summary>
    public const string Prefix = "";

    /// <summary>
    /// The view-model ending that such names replace, e.g. ExportOptionsViewModel gives
    /// ExportOptionsSettings.
    /// </summary>
    public const string Suffix = "ViewModel";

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

    /// <summary>
    /// Runs the function and returns its result; default when it throws.
    /// </summary>
    public static T? IgnoreErrors<T>(Func<T> func)
    {
        try
        {
            return func();
        }
        catch (Exception)
        {
            // Deliberately ignored, as in IgnoreErrors.
            return default;
        }
    }

    /// <summary>
    /// Returns the function's result, or the fallback when it throws.
    /// </summary>
    public static T IgnoreErrors<T>(Func<T> function, T fallback)
    {
        try
        {
            return function();
        }
        catch (Exception)
        {
            return fallback;
        }
    }

    /// <summary>
    /// Awaits the operation and drops any exception it throws.
    /// </summary>
    public static async Task IgnoreErrorsAsync(Func<Task> operation)
    {
        try
        {
            await operation().ConfigureAwait(false);
        }
        catch (Exception)
        {
            // Deliberately ignored, as in IgnoreErrors.
        }
    }

    /// <summary>
    /// Runs the action only when the condition holds at the time of the call.
    /// </summary>
    public static void ExecIfTrue(Action action, Func<bool> condition)
    {
        if (condition())
        {
            action();
        }
    }
}
