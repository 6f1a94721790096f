using PermissionsReporter.Core.Extensions;

namespace PermissionsReporter.Core.Logging;

/// <summary>
/// The scan log shared by the whole program. Entries may be added from any thread.
/// </summary>
public sealed class Logger
{
    /// <summary>Occurrences kept per entry; later repeats are only counted.</summary>
    public const int MaxRecordedOccurrences = 1000;

    private readonly Lock _lock = new();
    private readonly List<LogEntry> _entries = [];
    private readonly Dictionary<(LogEntry.ErrorSeverity, string), LogEntry> _entriesByMessage = [];
    private readonly Dictionary<LogEntry, List<LogOccurrence>> _occurrences = [];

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

    /// <summary>Logs a caught exception's full message as an error.</summary>
    public void AddError(Exception exception, string path)
    {
        AddError(exception.GetFullMessage(), path);
    }

    public void AddWarning(string message, string path)
    {
        Add(new LogEntry(LogEntry.ErrorSeverity.Warning, message, path));
    }

    /// <summary>
    /// Adds an entry read back from a saved report as it stands, with the occurrences saved with
    /// it (none when it was logged once).
    /// </summary>
    public void AddImported(LogEntry entry, IReadOnlyList<LogOccurrence>? occurrences)
    {
        using (_lock.EnterScope())
        {
            _entries.Add(entry);
            if (occurrences is { Count: > 0 })
            {
                _occurrences[entry] = [.. occurrences];
            }
        }
    }

    public void Clear()
    {
        using (_lock.EnterScope())
        {
            _entries.Clear();
            _entriesByMessage.Clear();
            _occurrences.Clear();
        }
    }

    public bool HasErrors()
    {
        using (_lock.EnterScope())
        {
            return _entries.Exists(static e => e.Severity == LogEntry.ErrorSeverity.Error);
        }
    }

    /// <summary>The recorded occurrences of a merged entry, oldest first; empty for a single one.</summary>
    public IReadOnlyList<LogOccurrence> GetOccurrences(LogEntry entry)
    {
        using (_lock.EnterScope())
        {
            return _occurrences.TryGetValue(entry, out var list) ? list.ToArray() : [];
        }
    }

    /// <summary>The distinct paths of an entry's recorded occurrences, or its own path.</summary>
    public IReadOnlyList<string> GetAllRelatedPaths(LogEntry entry)
    {
        var occurrences = GetOccurrences(entry);
        IEnumerable<string?> paths = occurrences.Count > 0 ? occurrences.Select(static o => o.Path) : [entry.RelatedPath];
        return paths.Where(static p => !string.IsNullOrEmpty(p)).Select(static p => p!).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>
    /// Writes the log as CSV: one row per entry, or with <paramref name="includeOccurrences"/> one
    /// row per recorded occurrence.
    /// </summary>
    public void SaveLog(string filePath, bool includeOccurrences = false)
    {
        var text = new System.Text.StringBuilder();
        text.AppendLine("DateTime,Severity,Message,RelatedPath,Occurrences");
        foreach (var entry in LogEntries)
        {
            var occurrences = includeOccurrences ? GetOccurrences(entry) : [];
            if (occurrences.Count == 0)
            {
                AppendCsvRow(text, entry.DateTime, entry, entry.RelatedPath, entry.Occurrences);
                continue;
            }
            foreach (var occurrence in occurrences)
            {
                AppendCsvRow(text, occurrence.Time, entry, occurrence.Path, 1);
            }
        }
        System.IO.File.WriteAllText(filePath, text.ToString(), System.Text.Encoding.UTF8);
    }

    private static void AppendCsvRow(System.Text.StringBuilder text, DateTime time, LogEntry entry, string? path, int occurrences)
    {
        text.Append(time.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)).Append(',')
            .Append(entry.SeverityString).Append(',')
            .Append(CsvField(entry.Message)).Append(',')
            .Append(CsvField(path)).Append(',')
            .Append(occurrences.ToString(System.Globalization.CultureInfo.InvariantCulture)).AppendLine();
    }

    private static string CsvField(string? value)
    {
        value ??= string.Empty;
        return value.IndexOfAny([',', '"', '\r', '\n']) >= 0 ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
    }

    /// <summary>
    /// A message logged again with the same severity is merged into its first entry: the count,
    /// last time and last path move on, and the occurrence is recorded while there is room.
    /// </summary>
    private void Add(LogEntry entry)
    {
        using (_lock.EnterScope())
        {
            var key = (entry.Severity, entry.RawMessage ?? entry.Message);
            if (!_entriesByMessage.TryGetValue(key, out var first))
            {
                _entriesByMessage[key] = entry;
                _entries.Add(entry);
                return;
            }
            if (!_occurrences.TryGetValue(first, out var list))
            {
                list = [new LogOccurrence(first.RelatedPath, first.DateTime)];
                _occurrences[first] = list;
            }
            first.Occurrences++;
            first.LastDateTime = entry.DateTime;
            first.LastRelatedPath = entry.RelatedPath;
            if (list.Count < MaxRecordedOccurrences)
            {
                list.Add(new LogOccurrence(entry.RelatedPath, entry.DateTime));
            }
            else
            {
                first.UnrecordedPathCount++;
            }
        }
    }
}
