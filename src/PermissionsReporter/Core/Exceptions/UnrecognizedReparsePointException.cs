namespace PermissionsReporter.Core.Exceptions;

/// <summary>
///  Represents the exception that is thrown when a reparse point cannot be recognized.
/// </summary>
public class UnrecognizedReparsePointException : Exception
{
    /// <summary>
    /// Standard exception constructors; the message and inner exception are passed through
    /// unchanged.
    /// </summary>
    public UnrecognizedReparsePointException()
    {
    }

    public UnrecognizedReparsePointException(string message)
        : base(message)
    {
    }

    public UnrecognizedReparsePointException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
