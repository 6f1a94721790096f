namespace PermissionsReporter.Utility;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

/// <summary>
/// Represents a ObservableCollection that has built in support for performing operations asynchronously on the current dispatcher
/// </summary>
/// <typeparam name="T"></typeparam>
/// <remarks>
/// https://stackoverflow.com/questions/23555673/asynchronous-observablecollection-and-thread-safe
/// </remarks>
public sealed class AsyncObservableCollection<T> : ObservableCollection<T>
  {
  /// <summary>
  /// Executes the action on the GUI thread, directly if already on it, otherwise synchronously through the dispatcher
  /// </summary>
  /// <param name="action">The delegate to invoke on the GUI thread</param>
  static void InvokeOnDispatcher(Action action)
    {
    DispatcherObject app = Application.Current;

    // With no application or dispatcher the check yields false, and the Invoke below is skipped
    // through the null checks, so the action is never run.
    if (app?.Dispatcher?.CheckAccess() ?? false)
      {
      action.Invoke();
      return;
      }

    // Invoke blocks the caller until the UI thread has run the action, so the change is done when
    // the method returns.
    app?.Dispatcher?.Invoke(action, DispatcherPriority.Normal, CancellationToken.None);
    }

  /// <summary>
  /// Constructor
  /// </summary>
  public AsyncObservableCollection()
    {
    }

  /// <summary>
  /// Adds the elements of the specified collection to the end of the ObservableCollection(Of T)
  /// </summary>
  /// <param name="items">Colletion to add</param>
  /// <param name="clearFirst">True to remove the existing items before adding</param>
  public void AddRange2(IEnumerable<T> items, bool clearFirst)
    {
    InvokeOnDispatcher(Do);

    void Do()
      {
      if (clearFirst)
        {
        // Clearing and adding touch the inner list directly, so no per-item event is raised and
        // these steps run on the GUI thread through the dispatcher.
        Items!.Clear();
        }

      ((List<T>)Items!).AddRange(items);

      // One Reset stands for the whole bulk change: Count, the indexer and the item list all move
      // together, so views rebuild once instead of once per item.
      OnReset();
      }
    }

  /// <summary>
  /// Inserts an item into the collection at the specified index
  /// </summary>
  /// <param name="item">Item to be inserted</param>
  /// <param name="comparer">Comparer for the type of item you are inserting</param>
  /// <remarks>The existing items should already be sorted for this to work properly</remarks>
  public void InsertSorted(T item, IComparer<T>? comparer)
    {
    comparer ??= Comparer<T>.Default;

    // BinarySearch returns a match's index, or the bitwise complement of the insertion point when
    // absent; with items 1,3,5 and item 4 it returns ~2, so ~index gives 2.
    int index = ((List<T>)Items).BinarySearch(item, comparer);

    // An item the comparer finds equal to an existing one is not inserted, so duplicates are
    // dropped silently.
    if (index < 0)
      {
      InsertItem(~index, item);
      }
    }

  /// <summary>
  /// Called by base class ObservableCollection when an item is added to list
  /// </summary>
  protected override void InsertItem(int index, T item)
    {
    InvokeOnDispatcher(Do);

    void Do()
      {
      base.InsertItem(index, item);
      }
    }

  /// <summary>
  /// Called by base class ObservableCollection when an item is removed from list
  /// </summary>
  protected override void RemoveItem(int index)
    {
    InvokeOnDispatcher(Do);

    void Do()
      {
      base.RemoveItem(index);
      }
    }

  /// <summary>
  /// Called by base class ObservableCollection
  /// </summary>
  protected override void SetItem(int index, T item)
    {
    InvokeOnDispatcher(Do);

    void Do()
      {
      base.SetItem(index, item);
      }
    }

  /// <summary>
  /// Called by base class ObservableCollection
  /// </summary>
  protected override void MoveItem(int oldIndex, int newIndex)
    {
    InvokeOnDispatcher(Do);

    void Do()
      {
      base.MoveItem(oldIndex, newIndex);
      }
    }

  /// <summary>
  /// Called by base class ObservableCollection
  /// </summary>
  protected override void ClearItems()
    {
    InvokeOnDispatcher(Do);

    void Do()
      {
      base.ClearItems();
      }
    }

  #region Private Methods

  /// <summary>
  /// Helper to raise the Count, indexer and reset notifications after a bulk change
  /// </summary>
  void OnReset()
    {
    OnPropertyChanged(new(nameof(Count)));
    // "Item[]" is the name bindings watch for indexer changes.
    OnPropertyChanged(new("Item[]"));
    OnCollectionChanged(new(NotifyCollectionChangedAction.Reset));
    }

  #endregion Private Methods
  }
