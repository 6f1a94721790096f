using System.Collections.Generic;
using System.Threading;

/// <summary>
///     Represents a thread-safe collection that adds items at the front and removes them from either end.
/// </summary>
public sealed class SynchronizedDeque<T0>
{
    /// <summary>
    ///     Represents an object used to synchronize access to the <see cref="SynchronizedDeque{T0}" />.
    /// </summary>
    private readonly Lock _lock = new();

    /// <summary>
    ///     Represents the underlying data structure used to store the elements of <see cref="SynchronizedDeque{T0}" /> instance.
    /// </summary>
    /// <remarks>
    ///     This field holds the queue data where elements are stored and managed in a thread-safe manner within a
    ///     <see cref="SynchronizedDeque{T0}" /> instance.
    /// </remarks>
    private readonly LinkedList<T0> _queue = [];

    /// <summary>
    ///     Gets the number of elements contained in the <see cref="SynchronizedDeque{T0}" />.
    /// </summary>
    /// <value>
    ///     The number of elements contained in the <see cref="SynchronizedDeque{T0}" />.
    /// </value>
    public int Count
    {
        // Read under the lock; the value may be stale as soon as it returns.
        get
        {
            using var wLock = _lock.EnterScope();

            return _queue.Count;
        }
    }

    public bool IsEmpty
    {
        get
        {
            using var wLock = _lock.EnterScope();

            return _queue.Count == 0;
        }
    }

    public void PushFront(T0 item)
    {
        using var wLock = _lock.EnterScope();

        _queue.AddFirst(item);
    }

    /// <summary>
    /// Returns false with a default item when empty. The check and the removal share one lock, so
    /// two callers can never take the same item.
    /// </summary>
    public bool TryPopFront(out T0? item)
    {
        using var wLock = _lock.EnterScope();

        if (_queue.First != null)
        {
            item = _queue.First.Value;
            _queue.RemoveFirst();
            return true;
        }

        item = default;
        return false;
    }

    /// <summary>
    /// Takes the oldest item, since PushFront always adds at the front.
    /// </summary>
    public bool TryPopBack(out T0? item)
    {
        using var wLock = _lock.EnterScope();

        if (_queue.Last != null)
        {
            item = _queue.Last.Value;
            _queue.RemoveLast();
            return true;
        }

        item = default;
        return false;
    }
}
