/*
 * Pairs a fixed value with a count that raises change notifications through SetProperty when
 * reassigned.
 */
using System;
using PermissionsReporter.Model;

public class CountedStat<T0> :
    ObservableObject
{
    private readonly Func<T0?, string> _description;
    private readonly T0? _stat;
    private long _counter;

    public CountedStat(T0? stat, long counter,
        Func<T0?, string>? description = null)
    {
        _stat = stat;
        Counter = counter;
        _description = description;
    }

    public T0? Stat => _stat;

    public long Counter
    {
        get => _counter;
        set => SetProperty(ref _counter, value);
    }

    /// <summary>
    /// Uses the formatter if one was given, else the value's ToString, else an empty string when
    /// both yield null.
    /// </summary>
    public string Description =>
        _description?.Invoke(Stat) ??
        Stat?.ToString() ??
        string.Empty;

    public override string ToString() =>
        $"{Description} - {Counter}";
}
