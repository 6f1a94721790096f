/*
 * Pairs a path with a time as an immutable value; equality, hashing, text form and deconstruction
 * all use both fields, so two occurrences match only when path and time both match.
 */
namespace PermissionsReporter.Core.Logging;
public readonly struct LogOccurrence : global::System.IEquatable<LogOccurrence>
{
    readonly string path;
    readonly global::System.DateTime time;
    public LogOccurrence(string Path, global::System.DateTime Time)
    {
        path = Path;
        time = Time;
    }
    public string Path
    {
        get => path;
        init => path = value;
    }
    public global::System.DateTime Time
    {
        get => time;
        init => time = value;
    }
    public override string ToString()
    {
        // The text is built from StringTable fragments and a label and value for each member. The
        // space before the closing brace is added only when PrintMembers reports output, which it
        // always does.
        global::System.Text.StringBuilder e = new(StringTable.ayd(1804625416));
        e.Append(StringTable.ayd(1804623625));
        if (PrintMembers(e))
        {
            e.Append(' ');
        }

        e.Append('}');
        return e.ToString();
    }
    bool PrintMembers( global::System.Text.StringBuilder e )
    {
        e.Append($"{StringTable.ayd(1804625532)}{Path}");
        e.Append($"{StringTable.ayd(1804625806)}{Time}");
        return true;
    }
    public static bool operator !=( LogOccurrence left, LogOccurrence right )
    {
        return !(left == right);
    }
    public static bool operator ==( LogOccurrence left, LogOccurrence right )
    {
        return left.Equals(right);
    }
    public override int GetHashCode()
    {
        // The path hash is multiplied by a fixed constant and the time hash is added; overflow
        // wraps in C#'s default unchecked context.
        return ((global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(path) * -1521134295) + global::System.Collections.Generic.EqualityComparer<global::System.DateTime>.Default.GetHashCode(time));
    }
    public override bool Equals( object? obj )
    {
        return obj is LogOccurrence other&&Equals(other);
    }
    public bool Equals( LogOccurrence other )
    {
        // Two null paths compare equal. DateTime equality compares ticks only, so times that
        // differ only in Kind still match.
        return global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(path, other.path)&&global::System.Collections.Generic.EqualityComparer<global::System.DateTime>.Default.Equals(time, other.time);
    }
    public void Deconstruct( out string Path, out global::System.DateTime Time )
    {
        Path = this.Path;
        Time = this.Time;
    }
}
