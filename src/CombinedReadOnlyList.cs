/*
 * Presents two observable lists as one read-only list. The constructor subscribes to both sources'
 * CollectionChanged and takes a snapshot array with the left items first, then the right. Every
 * source change rebuilds the snapshot and raises Count, Item[] and a Reset notification to this
 * list's own listeners. All reads go to the current snapshot: the indexer, Count, Contains,
 * IndexOf, CopyTo and enumeration. Every mutating member throws NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;

internal sealed class CombinedReadOnlyList : IList, IEnumerable, INotifyCollectionChanged, INotifyPropertyChanged
{
    private readonly IList _left;

    private readonly IList _right;

    /// <summary>
    /// The whole array is swapped on each rebuild and never edited in place, so an enumerator
    /// already running over the old array keeps seeing the old contents.
    /// </summary>
    private object[] _items;

    private NotifyCollectionChangedEventHandler _collectionChanged;

    private PropertyChangedEventHandler _propertyChanged;

    public CombinedReadOnlyList(IList left, IList right)
    {
        _left = left;
        _right = right;
        ((INotifyCollectionChanged)left).CollectionChanged += new NotifyCollectionChangedEventHandler(OnSourceCollectionChanged);
        ((INotifyCollectionChanged)right).CollectionChanged += new NotifyCollectionChangedEventHandler(OnSourceCollectionChanged);
        _items = BuildSnapshot();
    }

    public event NotifyCollectionChangedEventHandler CollectionChanged
    {
        add
        {
            // Adds a handler without a lock. The current delegate is combined with the new one and
            // published with CompareExchange; if another thread changed the field in between, the
            // loop retries with the newer value so no subscription is lost.
            NotifyCollectionChangedEventHandler notifyCollectionChangedEventHandler = _collectionChanged;
            NotifyCollectionChangedEventHandler notifyCollectionChangedEventHandler2;
            do
            {
                notifyCollectionChangedEventHandler2 = notifyCollectionChangedEventHandler;
                NotifyCollectionChangedEventHandler value2 = (NotifyCollectionChangedEventHandler)Delegate.Combine(notifyCollectionChangedEventHandler2, value);
                notifyCollectionChangedEventHandler = global::System.Threading.Interlocked.CompareExchange(ref _collectionChanged, value2, notifyCollectionChangedEventHandler2);
            }
            while (notifyCollectionChangedEventHandler != notifyCollectionChangedEventHandler2);
        }
        remove
        {
            // Same retry loop as add, using Delegate.Remove; removing a handler that is not
            // subscribed leaves the field unchanged.
            NotifyCollectionChangedEventHandler notifyCollectionChangedEventHandler = _collectionChanged;
            NotifyCollectionChangedEventHandler notifyCollectionChangedEventHandler2;
            do
            {
                notifyCollectionChangedEventHandler2 = notifyCollectionChangedEventHandler;
                NotifyCollectionChangedEventHandler value2 = (NotifyCollectionChangedEventHandler)Delegate.Remove(notifyCollectionChangedEventHandler2, value);
                notifyCollectionChangedEventHandler = global::System.Threading.Interlocked.CompareExchange(ref _collectionChanged, value2, notifyCollectionChangedEventHandler2);
            }
            while (notifyCollectionChangedEventHandler != notifyCollectionChangedEventHandler2);
        }
    }

    public event PropertyChangedEventHandler PropertyChanged
    {
        add
        {
            // Uses the same CompareExchange retry pattern as the CollectionChanged accessors.
            PropertyChangedEventHandler propertyChangedEventHandler = _propertyChanged;
            PropertyChangedEventHandler propertyChangedEventHandler2;
            do
            {
                propertyChangedEventHandler2 = propertyChangedEventHandler;
                PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Combine(propertyChangedEventHandler2, value);
                propertyChangedEventHandler = global::System.Threading.Interlocked.CompareExchange(ref _propertyChanged, value2, propertyChangedEventHandler2);
            }
            while (propertyChangedEventHandler != propertyChangedEventHandler2);
        }
        remove
        {
            PropertyChangedEventHandler propertyChangedEventHandler = _propertyChanged;
            PropertyChangedEventHandler propertyChangedEventHandler2;
            do
            {
                propertyChangedEventHandler2 = propertyChangedEventHandler;
                PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Remove(propertyChangedEventHandler2, value);
                propertyChangedEventHandler = global::System.Threading.Interlocked.CompareExchange(ref _propertyChanged, value2, propertyChangedEventHandler2);
            }
            while (propertyChangedEventHandler != propertyChangedEventHandler2);
        }
    }

    /// <summary>
    /// Reflects the last snapshot, not the sources' live counts.
    /// </summary>
    public int Count => _items.Length;

    /// <summary>
    /// Reports false even though every mutator throws; IsReadOnly is what marks the list as
    /// unchangeable.
    /// </summary>
    public bool IsFixedSize => false;

    public bool IsReadOnly => true;

    public bool IsSynchronized => false;

    public object SyncRoot => this;

    public object this[int index]
    {
        get => _items[index];
        set => throw new NotSupportedException();
    }

    /// <summary>
    /// Holds both sources' monitors, left then right, while counting and copying. Example: 2 left
    /// items and 3 right items give a 5-slot array, with left at 0–1 and right at 2–4. When both
    /// are empty, the shared empty array is returned.
    /// </summary>
    private object[] BuildSnapshot()
    {
        lock (_left)
        {
            lock (_right)
            {
                int leftCount = _left.Count;
                int rightCount = _right.Count;
                int totalCount = leftCount + rightCount;
                if (totalCount == 0)
                {
                    return Array.Empty<object>();
                }
                object[] snapshot = new object[totalCount];
                if (leftCount > 0)
                {
                    _left.CopyTo(snapshot, 0);
                }
                if (rightCount > 0)
                {
                    _right.CopyTo(snapshot, leftCount);
                }
                return snapshot;
            }
        }
    }

    private void OnSourceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Rebuilds before raising any event, so handlers that read Count or the indexer already
        // see the new contents. Reset is sent because no per-item difference is computed, and
        // listeners must re-read the whole list.
        _items = BuildSnapshot();
        _propertyChanged?.Invoke(this, PropertyChangedArgsCache.GetPropertyChangedArgs("Count"));
        _propertyChanged?.Invoke(this, PropertyChangedArgsCache.GetPropertyChangedArgs("Item[]"));
        _collectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    public bool Contains(object? value)
    {
        // Array.IndexOf matches with Equals and returns -1 when the value is absent.
        return Array.IndexOf(_items, value) >= 0;
    }

    public int IndexOf(object? value)
    {
        return Array.IndexOf(_items, value);
    }

    public void CopyTo(Array array, int index)
    {
        _items.CopyTo(array, index);
    }

    public IEnumerator GetEnumerator()
    {
        return _items.GetEnumerator();
    }

    public int Add(object? value) => throw new NotSupportedException();
    public void Clear() => throw new NotSupportedException();
    public void Insert(int index, object? value) => throw new NotSupportedException();
    public void Remove(object? value) => throw new NotSupportedException();
    public void RemoveAt(int index) => throw new NotSupportedException();
}
