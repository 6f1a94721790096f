// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.RadTreeView, RadTreeViewItem): a WPF TreeView with a
// settable SelectedItem, SelectedItems, expand/collapse of whole branches, BringPathIntoView and the cancellable
// PreviewSelected/PreviewCollapsed events.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Telerik.Windows;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A WPF TreeView whose containers are <see cref="RadTreeViewItem"/>s.
    /// </summary>
    public class RadTreeView : TreeView
    {
        /// <summary>
        /// Raised before an item is selected; marking it handled keeps the item unselected.
        /// </summary>
        public static readonly RoutedEvent PreviewSelectedEvent = EventManager.RegisterRoutedEvent(
            nameof(PreviewSelected), RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadTreeView));

        /// <summary>
        /// Raised before an item collapses; marking it handled keeps the item expanded.
        /// </summary>
        public static readonly RoutedEvent PreviewCollapsedEvent = EventManager.RegisterRoutedEvent(
            nameof(PreviewCollapsed), RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadTreeView));

        private bool syncingSelectedItems;

        public RadTreeView()
        {
            SelectedItems = new ObservableCollection<object>();
            SelectedItems.CollectionChanged += OnSelectedItemsChanged;
            AddHandler(TreeViewItem.SelectedEvent, new RoutedEventHandler(OnContainerSelected));
            AddHandler(TreeViewItem.UnselectedEvent, new RoutedEventHandler(OnContainerUnselected));
        }

        public event RadRoutedEventHandler PreviewSelected
        {
            add { AddHandler(PreviewSelectedEvent, value); }
            remove { RemoveHandler(PreviewSelectedEvent, value); }
        }

        public event RadRoutedEventHandler PreviewCollapsed
        {
            add { AddHandler(PreviewCollapsedEvent, value); }
            remove { RemoveHandler(PreviewCollapsedEvent, value); }
        }

        /// <summary>
        /// The selected item. Setting it selects the item's container when the container exists (BringPathIntoView
        /// creates the containers along a path); null clears the selection.
        /// </summary>
        public new object SelectedItem
        {
            get
            {
                return base.SelectedItem;
            }

            set
            {
                if (value == null)
                {
                    if (SelectedContainer != null)
                    {
                        SelectedContainer.IsSelected = false;
                    }

                    return;
                }

                RadTreeViewItem container = value as RadTreeViewItem ?? FindContainer(this, value);
                if (container != null)
                {
                    container.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// The selected items (at most one: the tree selects single items). Clearing it clears the selection.
        /// </summary>
        public ObservableCollection<object> SelectedItems { get; }

        /// <summary>
        /// Container of the selected item.
        /// </summary>
        public RadTreeViewItem SelectedContainer { get; private set; }

        /// <summary>
        /// Separator between the item texts in the paths given to <see cref="BringPathIntoView"/>.
        /// </summary>
        public string PathSeparator { get; set; } = "\\";

        /// <summary>
        /// Expands every item, including items whose containers are created later by the expansion.
        /// </summary>
        public void ExpandAll()
        {
            RadTreeViewItem.ExpandChildren(this);
        }

        /// <summary>
        /// Collapses every item that has a container.
        /// </summary>
        public void CollapseAll()
        {
            RadTreeViewItem.CollapseChildren(this);
        }

        /// <summary>
        /// Walks a path of item texts joined by <see cref="PathSeparator"/> from the root, expanding each item on
        /// the way so its children get containers, and scrolls the last item found into view. An item's text is
        /// read through TextSearch.TextPath or DisplayMemberPath when the tree sets one, else ToString().
        /// </summary>
        public void BringPathIntoView(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            string separator = string.IsNullOrEmpty(PathSeparator) ? "\\" : PathSeparator;
            ItemsControl level = this;
            RadTreeViewItem found = null;
            string remaining = path;
            while (level != null && remaining.Length > 0)
            {
                if (level.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                {
                    level.UpdateLayout();
                }

                RadTreeViewItem next = null;
                foreach (object item in level.Items)
                {
                    string rest = MatchSegment(remaining, GetItemText(item), separator);
                    if (rest != null)
                    {
                        next = level.ItemContainerGenerator.ContainerFromItem(item) as RadTreeViewItem;
                        remaining = rest;
                        break;
                    }
                }

                if (next == null)
                {
                    break;
                }

                found = next;
                if (remaining.Length > 0)
                {
                    next.IsExpanded = true;
                }

                level = next;
            }

            if (found != null)
            {
                found.UpdateLayout();
                found.BringIntoView();
            }
        }

        /// <summary>
        /// The container of <paramref name="item"/> at any depth, or null while it has none.
        /// </summary>
        public RadTreeViewItem ContainerFromItemRecursive(object item)
        {
            return FindContainer(this, item);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadTreeViewItem;
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            syncingSelectedItems = true;
            try
            {
                SelectedItems.Clear();
                if (e.NewValue != null)
                {
                    SelectedItems.Add(e.NewValue);
                }
            }
            finally
            {
                syncingSelectedItems = false;
            }

            base.OnSelectedItemChanged(e);
        }

        internal static RadTreeViewItem FindContainer(ItemsControl parent, object item)
        {
            if (parent.ItemContainerGenerator.ContainerFromItem(item) is RadTreeViewItem direct)
            {
                return direct;
            }

            for (int i = 0; i < parent.Items.Count; i++)
            {
                if (parent.ItemContainerGenerator.ContainerFromIndex(i) is RadTreeViewItem child)
                {
                    RadTreeViewItem found = FindContainer(child, item);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// What is left of <paramref name="path"/> after <paramref name="text"/> and one separator, or null when
        /// the path does not start with that item.
        /// </summary>
        private static string MatchSegment(string path, string text, string separator)
        {
            if (string.IsNullOrEmpty(text) || !path.StartsWith(text, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            string rest = path.Substring(text.Length);
            if (rest.StartsWith(separator, StringComparison.Ordinal))
            {
                return rest.Substring(separator.Length);
            }

            return rest.Length == 0 || text.EndsWith(separator, StringComparison.Ordinal) ? rest : null;
        }

        private string GetItemText(object item)
        {
            if (item is HeaderedItemsControl headered)
            {
                return headered.Header?.ToString();
            }

            string memberPath = TextSearch.GetTextPath(this);
            if (string.IsNullOrEmpty(memberPath))
            {
                memberPath = DisplayMemberPath;
            }

            if (string.IsNullOrEmpty(memberPath))
            {
                return item?.ToString();
            }

            object value = item;
            foreach (string name in memberPath.Split('.'))
            {
                PropertyInfo property = value?.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                value = property?.GetValue(value);
            }

            return value?.ToString();
        }

        private void OnContainerSelected(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is RadTreeViewItem container)
            {
                SelectedContainer = container;
            }
        }

        private void OnContainerUnselected(object sender, RoutedEventArgs e)
        {
            if (ReferenceEquals(e.OriginalSource, SelectedContainer))
            {
                SelectedContainer = null;
            }
        }

        private void OnSelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (syncingSelectedItems)
            {
                return;
            }

            object selected = base.SelectedItem;
            if (selected != null && !SelectedItems.Contains(selected) && SelectedContainer != null)
            {
                SelectedContainer.IsSelected = false;
            }

            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null && e.NewItems.Count > 0)
            {
                SelectedItem = e.NewItems[e.NewItems.Count - 1];
            }
        }
    }

    /// <summary>
    /// Container of a <see cref="RadTreeView"/> item. Selecting and collapsing first raise the tree's
    /// PreviewSelected and PreviewCollapsed events, which can cancel them.
    /// </summary>
    public class RadTreeViewItem : TreeViewItem
    {
        private bool selectionApproved;

        static RadTreeViewItem()
        {
            IsExpandedProperty.OverrideMetadata(typeof(RadTreeViewItem), new FrameworkPropertyMetadata(false, null, CoerceIsExpanded));
            IsSelectedProperty.OverrideMetadata(typeof(RadTreeViewItem), new FrameworkPropertyMetadata(false, null, CoerceIsSelected));
        }

        /// <summary>
        /// The data item this container shows (the container itself when it was declared directly).
        /// </summary>
        public object Item
        {
            get
            {
                ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(this);
                object item = owner?.ItemContainerGenerator.ItemFromContainer(this);
                return item == null || item == DependencyProperty.UnsetValue ? this : item;
            }
        }

        /// <summary>
        /// The container of the parent item, or null for a root item.
        /// </summary>
        public RadTreeViewItem ParentItem
        {
            get { return ItemsControl.ItemsControlFromItemContainer(this) as RadTreeViewItem; }
        }

        /// <summary>
        /// Expands this item and all items below it, including those whose containers the expansion creates.
        /// </summary>
        public void ExpandAll()
        {
            IsExpanded = true;
            ExpandChildren(this);
        }

        /// <summary>
        /// Collapses this item and all items below it that have containers.
        /// </summary>
        public void CollapseAll()
        {
            CollapseChildren(this);
            IsExpanded = false;
        }

        internal static void ExpandChildren(ItemsControl parent)
        {
            ItemContainerGenerator generator = parent.ItemContainerGenerator;
            if (generator.Status != GeneratorStatus.ContainersGenerated)
            {
                EventHandler handler = null;
                handler = (sender, e) =>
                {
                    if (generator.Status != GeneratorStatus.ContainersGenerated)
                    {
                        return;
                    }

                    generator.StatusChanged -= handler;
                    if (parent is not RadTreeViewItem item || item.IsExpanded)
                    {
                        ExpandChildren(parent);
                    }
                };
                generator.StatusChanged += handler;
                return;
            }

            for (int i = 0; i < parent.Items.Count; i++)
            {
                if (generator.ContainerFromIndex(i) is RadTreeViewItem child)
                {
                    child.ExpandAll();
                }
            }
        }

        internal static void CollapseChildren(ItemsControl parent)
        {
            for (int i = 0; i < parent.Items.Count; i++)
            {
                if (parent.ItemContainerGenerator.ContainerFromIndex(i) is RadTreeViewItem child)
                {
                    child.CollapseAll();
                }
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadTreeViewItem;
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            if (!IsSelected && !RaisePreview(RadTreeView.PreviewSelectedEvent))
            {
                return;
            }

            selectionApproved = true;
            try
            {
                base.OnGotFocus(e);
            }
            finally
            {
                selectionApproved = false;
            }
        }

        private static object CoerceIsExpanded(DependencyObject d, object value)
        {
            var item = (RadTreeViewItem)d;
            if (!(bool)value && item.IsExpanded && !item.RaisePreview(RadTreeView.PreviewCollapsedEvent))
            {
                return true;
            }

            return value;
        }

        private static object CoerceIsSelected(DependencyObject d, object value)
        {
            var item = (RadTreeViewItem)d;
            if ((bool)value && !item.IsSelected && !item.selectionApproved && !item.RaisePreview(RadTreeView.PreviewSelectedEvent))
            {
                return false;
            }

            return value;
        }

        /// <summary>
        /// Raises a preview event from this item; true when no handler marked it handled.
        /// </summary>
        private bool RaisePreview(RoutedEvent routedEvent)
        {
            var args = new RadRoutedEventArgs(routedEvent, this);
            RaiseEvent(args);
            return !args.Handled;
        }
    }
}
