// Stand-in for Telerik UI for WPF data descriptors (Telerik.Windows.Data.ISortDescriptor, IGroupDescriptor,
// SortDescriptorCollection, GroupDescriptorCollection, DataItemCollection and
// Telerik.Windows.Controls.GridView.ColumnSortDescriptor / ColumnGroupDescriptor): observable collections
// with suspendable notifications that the grid turns into ICollectionView sort and group descriptions.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Controls;

namespace Telerik.Windows.Data
{
    public interface ISortDescriptor
    {
    }

    public interface IGroupDescriptor
    {
    }

    /// <summary>
    /// An ObservableCollection whose change notifications can be held back: while suspended no
    /// CollectionChanged is raised, and resuming raises a single Reset if anything changed.
    /// </summary>
    public class SuspendableDescriptorCollection<T> : ObservableCollection<T>
    {
        private int suspendCount;
        private bool changedWhileSuspended;

        public bool IsNotificationSuspended
        {
            get { return suspendCount > 0; }
        }

        public void SuspendNotifications()
        {
            suspendCount++;
        }

        public void ResumeNotifications()
        {
            if (suspendCount == 0)
            {
                return;
            }

            suspendCount--;
            if (suspendCount == 0 && changedWhileSuspended)
            {
                changedWhileSuspended = false;
                OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (suspendCount > 0)
            {
                changedWhileSuspended = true;
                return;
            }

            base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (suspendCount > 0)
            {
                return;
            }

            base.OnPropertyChanged(e);
        }
    }

    /// <summary>
    /// RadGridView.SortDescriptors: applied in order as the items view's SortDescriptions.
    /// </summary>
    public class SortDescriptorCollection : SuspendableDescriptorCollection<ISortDescriptor>
    {
    }

    /// <summary>
    /// RadGridView.GroupDescriptors: applied in order as the items view's GroupDescriptions.
    /// </summary>
    public class GroupDescriptorCollection : SuspendableDescriptorCollection<IGroupDescriptor>
    {
    }

    /// <summary>
    /// RadGridView.Items: a view over the grid's ItemCollection that exposes CollectionChanged publicly.
    /// </summary>
    public class DataItemCollection : IList, INotifyCollectionChanged
    {
        private readonly ItemCollection items;
        private NotifyCollectionChangedEventHandler collectionChanged;

        public DataItemCollection(ItemCollection items)
        {
            this.items = items ?? throw new ArgumentNullException(nameof(items));
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                if (collectionChanged == null)
                {
                    ((INotifyCollectionChanged)items).CollectionChanged += OnItemsChanged;
                }
                collectionChanged += value;
            }
            remove
            {
                collectionChanged -= value;
                if (collectionChanged == null)
                {
                    ((INotifyCollectionChanged)items).CollectionChanged -= OnItemsChanged;
                }
            }
        }

        public int Count
        {
            get { return items.Count; }
        }

        public bool IsEmpty
        {
            get { return items.IsEmpty; }
        }

        public object CurrentItem
        {
            get { return items.CurrentItem; }
        }

        public IEnumerable SourceCollection
        {
            get { return items.SourceCollection; }
        }

        public bool IsReadOnly
        {
            get { return ((IList)items).IsReadOnly; }
        }

        public bool IsFixedSize
        {
            get { return ((IList)items).IsFixedSize; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return ((ICollection)items).SyncRoot; }
        }

        public object this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }

        /// <summary>
        /// Re-reads the source and re-applies sorting and grouping.
        /// </summary>
        public void Refresh()
        {
            items.Refresh();
        }

        public int Add(object value)
        {
            return items.Add(value);
        }

        public void Clear()
        {
            items.Clear();
        }

        public bool Contains(object value)
        {
            return items.Contains(value);
        }

        public int IndexOf(object value)
        {
            return items.IndexOf(value);
        }

        public void Insert(int index, object value)
        {
            items.Insert(index, value);
        }

        public void Remove(object value)
        {
            items.Remove(value);
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }

        public void CopyTo(Array array, int index)
        {
            ((ICollection)items).CopyTo(array, index);
        }

        public IEnumerator GetEnumerator()
        {
            return ((IEnumerable)items).GetEnumerator();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            collectionChanged?.Invoke(this, e);
        }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    using Telerik.Windows.Controls;
    using Telerik.Windows.Data;

    /// <summary>
    /// Sorts the grid by a column's member.
    /// </summary>
    public class ColumnSortDescriptor : ISortDescriptor
    {
        public GridViewColumn Column { get; set; }

        public ListSortDirection SortDirection { get; set; }
    }

    /// <summary>
    /// Groups the grid by a column's member; with a SortDirection the groups are also ordered.
    /// </summary>
    public class ColumnGroupDescriptor : IGroupDescriptor
    {
        public GridViewColumn Column { get; set; }

        public ListSortDirection? SortDirection { get; set; }
    }
}
