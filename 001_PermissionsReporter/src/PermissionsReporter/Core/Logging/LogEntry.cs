namespace PermissionsReporter.Core.Logging;

/// <summary>
/// One warning or error of a scan, with the path it concerns.
/// </summary>
public class LogEntry
{
    public enum ErrorSeverity
    {
        Error,
        Warning
    }

    public LogEntry(ErrorSeverity severity, string message, string relatedPath)
    {
        Severity = severity;
        Message = message;
        RelatedPath = relatedPath;
        DateTime = DateTime.Now;
    }

    public ErrorSeverity Severity { get; }
    public string Message { get; }
    public string RelatedPath { get; }
    public DateTime DateTime { get; }
}
