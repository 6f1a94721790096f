/*
 * Adds up elapsed Stopwatch ticks per TimingBucket across threads. Each thread adds to its own
 * array, which is registered once in a shared bag, and readers sum all registered arrays for a
 * bucket. Measure returns a TimingScope, and disposing that scope calls Add. Reset zeroes the
 * arrays in place, so threads keep their buffers.
 */
using System.Collections.Concurrent;
using System.Diagnostics;

namespace PermissionsReporter.Core.Diagnostics;

public static class ScanTiming
{
    /// <summary>
    /// Because each thread has its own array, Add needs no lock. The field stays null until the
    /// thread's first Add.
    /// </summary>
    [ThreadStatic]
    private static long[] localTotals;

    /// <summary>
    /// Arrays are indexed by (int)bucket, so bucket values are expected to run from 0 to this count
    /// minus one.
    /// </summary>
    private static readonly int _bucketCount = Enum.GetValues<TimingBucket>().Length;

    /// <summary>
    /// Arrays are never removed, so totals from threads that have ended still count.
    /// </summary>
    private static readonly ConcurrentBag<long[]> allThreadTotals = [];

    public static TimingScope Measure(TimingBucket bucket)
    {
        return new TimingScope(bucket);
    }

    internal static void Add(TimingBucket bucket, long ticks)
    {
        (localTotals ??= CreateThreadBuffer())[(int)bucket] += ticks;
    }

    private static long[] CreateThreadBuffer()
    {
        long[] totals = new long[_bucketCount];
        allThreadTotals.Add(totals);
        return totals;
    }

    public static TimeSpan Get(TimingBucket bucket)
    {
        long ticks = 0;

        foreach (long[] totals in allThreadTotals)
        {
            ticks += Volatile.Read(ref totals[(int)bucket]);
        }

        return TicksToTimeSpan(ticks);
    }

    public static IReadOnlyList<TimingSnapshot> GetSnapshot()
    {
        TimingSnapshot[] snapshot = new TimingSnapshot[_bucketCount];

        for (int bucketIndex = 0; bucketIndex < _bucketCount; bucketIndex++)
        {
            long ticks = 0;

            foreach (long[] totals in allThreadTotals)
            {
                ticks += Volatile.Read(ref totals[bucketIndex]);
            }

            snapshot[bucketIndex] = new TimingSnapshot((TimingBucket)bucketIndex, TicksToTimeSpan(ticks));
        }

        return snapshot;
    }

    public static void Reset()
    {
        foreach (long[] totals in allThreadTotals)
        {
            Array.Clear(totals);
        }
    }

    private static TimeSpan TicksToTimeSpan(long ticks)
    {
        // Example: with a Frequency of 10,000,000 per second, 25,000,000 ticks gives 2.5 seconds.
        return TimeSpan.FromSeconds((double)ticks / Stopwatch.Frequency);
    }
}
