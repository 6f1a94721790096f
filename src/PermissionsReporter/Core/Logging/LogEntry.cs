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
        RawMessage = message;
        RelatedPath = relatedPath;
        DateTime = DateTime.Now;
    }

    /// <summary>
    /// An empty entry, filled field by field when a saved report's log is read back.
    /// </summary>
    public LogEntry()
    {
    }

    public ErrorSeverity Severity { get; set; }
    public string Message { get; set; } = string.Empty;
    public string RelatedPath { get; set; } = string.Empty;
    public DateTime DateTime { get; set; }

    public string SeverityString => Severity.ToString();

    /// <summary>
    /// The message as it was logged; repeats of the same severity and raw message are merged
    /// into one entry.
    /// </summary>
    public string? RawMessage { get; set; }

    /// <summary>How often the message was logged; 1 for a message seen once.</summary>
    public int Occurrences { get; set; } = 1;

    public DateTime? LastDateTime { get; set; }
    public string LastRelatedPath { get; set; } = string.Empty;

    /// <summary>Repeats whose path was counted but not kept, because the entry's list was full.</summary>
    public int UnrecordedPathCount { get; set; }

    /// <summary>One tab-separated line: date, severity, message and path.</summary>
    public string GetClipboardString()
    {
        return string.Join("\t", DateTime.ToString(System.Globalization.CultureInfo.CurrentCulture), SeverityString, Message, RelatedPath);
    }
}
