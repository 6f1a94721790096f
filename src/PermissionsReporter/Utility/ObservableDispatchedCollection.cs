using System.Collections.Specialized;
using System.Collections;
using PermissionsReporter.Core.Diagnostics;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System;
using System.Linq;
using System.Threading;
using System.Windows;

namespace PermissionsReporter.Utility;

/// <summary>
/// An ObservableCollection that minimises UI thread marshalling.
///
/// Mutations made on the UI thread raise the usual notifications.
/// Mutations made from background threads change the backing list directly
/// and a single deferred Reset notification is queued for the UI thread.
///
/// All mutations lock on the collection instance.
/// </summary>
public sealed class ObservableDispatchedCollection<T>
    : ObservableCollection<T>, ICollectionRefresh
{
    /// <summary>
    /// Initializes a new empty instance.
    /// </summary>
    public ObservableDispatchedCollection() : base() { }
    /// <summary>
    /// Initializes a new instance of the <see cref="ObservableDispatchedCollection{T}"/> with an existing IEnumerable
    /// </summary>
    /// <param name="enumerable">The seed input</param>
    public ObservableDispatchedCollection(IEnumerable<T> enumerable) : base(enumerable) { }

    // Whether a deferred flush is currently scheduled (Interlocked to ensure visibility across threads)
    private byte _flushScheduled;
    // Number of CollectionChanged subscribers; no flush is scheduled while there are none.
    private byte _hasCollectionChangedSubscriber;
    // Track CollectionChanged subscriber count for fast flush-skip
    public override event NotifyCollectionChangedEventHandler? CollectionChanged
    {
        // Each add and remove adjusts the subscriber count, which gates flush scheduling.
        add { base.CollectionChanged += value; IncrementSubscriber(); }
        remove { base.CollectionChanged -= value; DecrementSubscriber(); }
    }

    /// <summary>
    /// Increments the subscriber count.
    /// </summary>
    private void IncrementSubscriber()
    {
        // Compare-and-swap loop so concurrent subscribes do not lose an increment.
        byte expected;
        do
        {
            expected = Volatile.Read(ref _hasCollectionChangedSubscriber);
            // Saturates at 255 rather than wrapping to 0, which would suppress all flushes.
            if (expected == 255) return; // byte max, very unlikely
        }
        while (Interlocked.CompareExchange(ref _hasCollectionChangedSubscriber, (byte)(expected + 1), expected) != expected);
    }

    /// <summary>
    /// Decrements the subscriber count.
    /// </summary>
    private void DecrementSubscriber()
    {
        // Compare-and-swap loop for concurrent unsubscribes.
        byte expected;
        do
        {
            expected = Volatile.Read(ref _hasCollectionChangedSubscriber);
            // Stays at 0 instead of wrapping to 255 on an unmatched remove.
            if (expected == 0) return;
        }
        while (Interlocked.CompareExchange(ref _hasCollectionChangedSubscriber, (byte)(expected - 1), expected) != expected);
    }

    /// <summary>
    /// Raises a Reset notification for all accumulated changes.
    /// </summary>
    void ICollectionRefresh.Refresh()
    {
        // Cleared before raising events so a mutation during notification can schedule a new flush
        // rather than being lost.
        Interlocked.Exchange(ref _flushScheduled, (byte)0);
        // Notify consumers that the collection changed
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
        // "Item[]" is the indexer property name bindings listen for.
        OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(
            NotifyCollectionChangedAction.Reset));
    }

    // --- Helpers ---

    /// <summary>
    /// True on the thread of the WPF application. Where the WPF runtime is absent (a test host on
    /// another system) there is no such thread.
    /// </summary>
    private static bool IsOnUiThread()
    {
        try
        {
            return CheckUiAccess();
        }
        catch (System.IO.FileNotFoundException)
        {
            return false;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool CheckUiAccess() => Application.Current?.Dispatcher?.CheckAccess() == true;

    /// <summary>
    /// Schedules a deferred UI notification.
    /// Called after any non-Dispatcher collection mutation. Fast-skips if
    /// no subscriber is registered or a flush is already in flight.
    /// </summary>
    private void ScheduleFlushIfNeeded()
    {
        // Fast path: no one is listening for changes
        if (Volatile.Read(ref _hasCollectionChangedSubscriber) == 0) return;

        // Only schedule one flush at a time; subsequent calls are no-ops
        if (Interlocked.CompareExchange(ref _flushScheduled, 1, 0) == 0)
        {
            // At most one post is pending: the flag stays 1 until Refresh clears it.
            UiDispatchQueue.Post(this);
        }
    }

    /// <summary>
    /// Adds multiple items at once, optionally clearing the collection first,
    /// and raises a single Reset notification.
    /// </summary>
    public void ReplaceItems(IEnumerable<T> source, bool clearFirst)
    {
        using TimingScope _timing = ScanTiming.Measure(TimingBucket.UI_RESULTS_ADD);
        // Items is a List<T> in ObservableCollection by default; the casts rely on that.
        lock (this)
        {
            // Clear and add happen under one lock, so no reader sees the list half filled.
            if (clearFirst)
                ((List<T>)Items).Clear();
            ((List<T>)Items).AddRange(source);
        }
        // Raise Reset notification directly on the UI thread, otherwise defer it.
        if (IsOnUiThread())
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(
                NotifyCollectionChangedAction.Reset));
        }
        else
        {
            ScheduleFlushIfNeeded();
        }
    }

    /// <summary>
    /// Adds a single item while preserving sorted order.
    /// Items that already compare equal to an existing one are not added.
    ///
    /// Thread-safety: the entire BinarySearch+Insert sequence runs under the collection lock.
    /// </summary>
    public void InsertSorted(T item, IComparer<T>? comparer)
    {
        using TimingScope _timing = ScanTiming.Measure(TimingBucket.UI_RESULTS_ADD);
        // Without a comparer, T must implement IComparable or BinarySearch throws.
        comparer ??= Comparer<T>.Default;
        lock (this)
        {
            List<T> backing = (List<T>)Items;
            // A negative result is the bitwise complement of the insert point; an equal item
            // yields a non-negative index and is skipped.
            int idx = backing.BinarySearch(item, comparer);
            if (idx < 0)
            {
                // E.g. idx -3 gives insertAt 2.
                int insertAt = ~idx;
                // On the UI thread, insert with the regular notification
                if (IsOnUiThread())
                {
                    // Calls base directly, skipping the override's second lock and thread check.
                    base.InsertItem(insertAt, item);
                    return; // base.InsertItem already raises the notification - no flush needed
                }
                else
                {
                    backing.Insert(insertAt, item);
                    // Called under the lock, unlike the other mutators, which schedule after
                    // releasing it.
                    ScheduleFlushIfNeeded();
                }
            }
        }
    }

    /// <summary>
    /// Adds a single item at the end of the collection,
    /// mimicking the base class's functionality, with timing and flush logic.
    /// </summary>
    /// <param name="item">item</param>
    public void AddItem(T item)
    {
        using TimingScope _timing = ScanTiming.Measure(TimingBucket.UI_RESULTS_ADD);
        lock (this)
        {
            if (IsOnUiThread())
            {
                // Base insert raises Add with the index Count, the end of the list.
                base.InsertItem(Count, item);
                return; // base.InsertItem already raises the notification - no flush needed
            }
            else
            {
                ((List<T>)Items).Add(item);
            }
        }
        // Reached only off the UI thread, since the UI branch returns early.
        ScheduleFlushIfNeeded();
    }

    // --- Overrides ---

    protected override void InsertItem(int index, T item)
    {
        // Each override branches the same way: UI thread raises normal events; other threads edit
        // the list and defer one Reset.
        if (IsOnUiThread())
        {
            lock (this)
            {
                base.InsertItem(index, item);
            }
        }
        else
        {
            lock (this)
            {
                ((List<T>)Items).Insert(index, item);
            }
            ScheduleFlushIfNeeded();
        }
    }

    /// <summary>
    /// Same UI/background split as InsertItem.
    /// </summary>
    protected override void RemoveItem(int index)
    {
        if (IsOnUiThread())
        {
            lock (this)
            {
                base.RemoveItem(index);
            }
        }
        else
        {
            lock (this)
            {
                ((List<T>)Items).RemoveAt(index);
            }
            ScheduleFlushIfNeeded();
        }
    }

    /// <summary>
    /// Same UI/background split as InsertItem.
    /// </summary>
    protected override void SetItem(int index, T item)
    {
        if (IsOnUiThread())
        {
            lock (this)
            {
                base.SetItem(index, item);
            }
        }
        else
        {
            lock (this)
            {
                ((List<T>)Items)[index] = item;
            }
            ScheduleFlushIfNeeded();
        }
    }

    /// <summary>
    /// Background move is remove then insert; newIndex refers to positions after the removal.
    /// </summary>
    protected override void MoveItem(int oldIndex, int newIndex)
    {
        if (IsOnUiThread())
        {
            lock (this)
            {
                base.MoveItem(oldIndex, newIndex);
            }
        }
        else
        {
            lock (this)
            {
                // Read before RemoveAt, which would shift the index.
                T item = ((List<T>)Items)[oldIndex];
                ((List<T>)Items).RemoveAt(oldIndex);
                ((List<T>)Items).Insert(newIndex, item);
            }
            ScheduleFlushIfNeeded();
        }
    }

    /// <summary>
    /// Same UI/background split as InsertItem.
    /// </summary>
    protected override void ClearItems()
    {
        if (IsOnUiThread())
        {
            lock (this)
            {
                base.ClearItems();
            }
        }
        else
        {
            lock (this)
            {
                ((List<T>)Items).Clear();
            }
            ScheduleFlushIfNeeded();
        }
    }
}
