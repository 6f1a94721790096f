namespace PermissionsReporter.Core.Logging;

/// <summary>
/// The scan log shared by the whole program. Entries may be added from any thread.
/// </summary>
public sealed class Logger
{
    private readonly Lock _lock = new();
    private readonly List<LogEntry> _entries = [];

    public static Logger Instance { get; } = new();

    private Logger() { }

    public IReadOnlyList<LogEntry> LogEntries
    {
        get
        {
            using (_lock.EnterScope())
            {
                return _entries.ToArray();
            }
        }
    }

    public void AddError(string message, string path)
    {
        Add(new LogEntry(LogEntry.ErrorSeverity.Error, message, path));
    }

    public void AddWarning(string message, string path)
    {
        Add(new LogEntry(LogEntry.ErrorSeverity.Warning, message, path));
    }

    private void Add(LogEntry entry)
    {
        using (_lock.EnterScope())
        {
            _entries.Add(entry);
        }
    }
}
