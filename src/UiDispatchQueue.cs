/*
 * Lets any thread queue collection refreshes that then run in batches on the WPF dispatcher at
 * Background priority. An interlocked flag keeps at most one drain scheduled while items wait.
 * Each drain runs up to 128 items or about 8 ms, then reschedules itself if items remain. Without
 * a dispatcher the flag is cleared and the items stay queued for a later Post to retry.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

internal static class UiDispatchQueue
{
    private const int MaxItemsPerDrain = 128;

    private static int s_isScheduled;
    /// <summary>
    /// Converts 8 ms into Stopwatch ticks; with a frequency of 10,000,000 this is 80,000 ticks.
    /// </summary>
    private static readonly long s_drainBudgetTicks = 8L * Stopwatch.Frequency / 1000L;
    private static readonly ConcurrentQueue<ICollectionRefresh> s_pending = new();

    public static void Post(ICollectionRefresh item)
    {
        s_pending.Enqueue(item);
        ScheduleDrain();
    }

    private static void ScheduleDrain()
    {
        // Only the caller that switches the flag from 0 to 1 schedules a drain; other callers rely
        // on that drain to pick up their items.
        if (Interlocked.CompareExchange(ref s_isScheduled, 1, 0) != 0)
            return;

        if (!BeginDrain())
        {
            Interlocked.Exchange(ref s_isScheduled, 0);
        }
    }

    /// <summary>
    /// Queues a drain on the application dispatcher; false without one, as where the WPF runtime
    /// is absent (a test host on another system).
    /// </summary>
    private static bool BeginDrain()
    {
        try
        {
            return BeginDrainOnDispatcher();
        }
        catch (System.IO.FileNotFoundException)
        {
            return false;
        }
    }

    /// <summary>
    /// Keeping the WPF types in a method that is not inlined means a missing WPF assembly fails
    /// when this method is compiled at the call, inside BeginDrain's try block.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool BeginDrainOnDispatcher()
    {
        Dispatcher? dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null)
            return false;

        dispatcher.BeginInvoke(new Action(DrainQueue), DispatcherPriority.Background);
        return true;
    }

    private static void DrainQueue()
    {
        // The flag is cleared first so that items posted during this drain can schedule the next
        // one.
        Interlocked.Exchange(ref s_isScheduled, 0);
        long startTimestamp = Stopwatch.GetTimestamp();
        int processed = 0;

        do
        {
            if (!s_pending.TryDequeue(out ICollectionRefresh? item))
                break;

            item.Refresh();
            processed++;
        } while (processed < MaxItemsPerDrain && Stopwatch.GetTimestamp() - startTimestamp < s_drainBudgetTicks);

        if (!s_pending.IsEmpty)
            ScheduleDrain();
    }
}
