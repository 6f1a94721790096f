namespace PermissionsReporter.Core.Extensions;

public static class ExceptionExtensions
{
    /// <summary>
    /// The message of the exception followed by those of its inner exceptions, separated by " - ".
    /// </summary>
    public static string GetFullMessage(this Exception exception)
    {
        var messages = new List<string>();
        for (Exception current = exception; current != null; current = current.InnerException)
        {
            messages.Add(current.Message);
        }

        return string.Join(" - ", messages);
    }
}
