// Stand-in for Telerik UI for WPF grids (Telerik.Windows.Controls.RadGridView, RadTreeListView,
// Telerik.Windows.Controls.GridView.GridViewDataControl and their event args, keyboard command provider and
// search panel): a WPF DataGrid with Telerik-style columns, sort/group descriptors and a Sorting event.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.TreeListView;

namespace Telerik.Windows.Controls
{
    public enum SortingState
    {
        None,
        Ascending,
        Descending,
    }

    public enum ScrollUpdateMode
    {
        RealTime,
        Deferred,
    }

    /// <summary>
    /// Raised before a column header click sorts the grid. Handlers may change NewSortingState, or set
    /// Cancel to sort the data themselves; the header then shows the NewSortingState they chose.
    /// </summary>
    public class GridViewSortingEventArgs : EventArgs
    {
        private SortingState newSortingState;

        public GridViewSortingEventArgs(GridViewColumn column, GridViewDataControl dataControl, SortingState oldSortingState, SortingState newSortingState, bool isMultipleColumnSorting)
        {
            Column = column;
            DataControl = dataControl;
            OldSortingState = oldSortingState;
            this.newSortingState = newSortingState;
            IsMultipleColumnSorting = isMultipleColumnSorting;
        }

        public GridViewColumn Column { get; private set; }

        public GridViewDataControl DataControl { get; private set; }

        public SortingState OldSortingState { get; private set; }

        public SortingState NewSortingState
        {
            get { return newSortingState; }
            set
            {
                newSortingState = value;
                IsNewSortingStateSet = true;
            }
        }

        public bool IsMultipleColumnSorting { get; set; }

        public bool Cancel { get; set; }

        internal bool IsNewSortingStateSet { get; private set; }
    }

    public class VisibilityChangedEventArgs : EventArgs
    {
        public VisibilityChangedEventArgs(Visibility newVisibility)
        {
            NewVisibility = newVisibility;
        }

        public Visibility NewVisibility { get; private set; }
    }

    /// <summary>
    /// The data grid (rows are <see cref="GridViewRow"/>).
    /// </summary>
    public class RadGridView : GridViewDataControl
    {
    }

    /// <summary>
    /// The tree list grid (rows are <see cref="TreeListViewRow"/>; expanding a row shows its details).
    /// </summary>
    public class RadTreeListView : GridViewDataControl
    {
        internal override GridViewRow CreateRow()
        {
            return new TreeListViewRow();
        }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    using Telerik.Windows.Controls;
    using Telerik.Windows.Controls.GridView.SearchPanel;
    using Telerik.Windows.Data;

    public interface IKeyboardCommandProvider
    {
        IEnumerable<ICommand> ProvideCommandsForKey(Key key);
    }

    /// <summary>
    /// Supplies commands the grid runs for a key after its own key handling. The standard
    /// navigation keys are handled by the DataGrid itself, so the default list is empty.
    /// </summary>
    public class DefaultKeyboardCommandProvider : IKeyboardCommandProvider
    {
        private readonly GridViewDataControl dataControl;

        public DefaultKeyboardCommandProvider(GridViewDataControl dataControl)
        {
            this.dataControl = dataControl ?? throw new ArgumentNullException(nameof(dataControl));
        }

        /// <summary>
        /// Returns no commands, so a key gets only the DataGrid's own handling plus whatever a
        /// subclass returns here. The Telerik default provider, by contrast, returns built-in grid
        /// commands for keys such as Enter, Tab and the arrow keys.
        /// </summary>
        public virtual IEnumerable<ICommand> ProvideCommandsForKey(Key key)
        {
            return Array.Empty<ICommand>();
        }
    }

    public class RowEventArgs : EventArgs
    {
        public RowEventArgs(GridViewRowItem row)
        {
            Row = row;
        }

        public GridViewRowItem Row { get; private set; }
    }

    /// <summary>
    /// A search box for a grid; ClearSearchValue empties it.
    /// </summary>
    public class GridViewSearchPanel : Control
    {
        /// <summary>
        /// Only stored: nothing reads SearchText, so changing it filters no rows. In Telerik, the
        /// search panel's text filters the grid's rows.
        /// </summary>
        public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register(
            nameof(SearchText), typeof(string), typeof(GridViewSearchPanel), new FrameworkPropertyMetadata(string.Empty));

        static GridViewSearchPanel()
        {
            CommandManager.RegisterClassCommandBinding(typeof(GridViewSearchPanel), new CommandBinding(
                GridViewSearchPanelCommands.ClearSearchValue,
                (sender, e) => ((GridViewSearchPanel)sender).SearchText = string.Empty));
        }

        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }
    }

    /// <summary>
    /// Common base of RadGridView and RadTreeListView: a DataGrid whose columns are GridViewColumns
    /// (generated columns become GridViewDataColumns), sorted and grouped through SortDescriptors and
    /// GroupDescriptors, with a Telerik-style Sorting event, RowActivated and a keyboard command provider.
    /// </summary>
    public class GridViewDataControl : DataGrid
    {
        /// <summary>
        /// Only stored: the stub shows nothing while IsBusy is true, unlike Telerik, which overlays
        /// a busy indicator on the grid.
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(
            nameof(IsBusy), typeof(bool), typeof(GridViewDataControl), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Only stored: the stub hosts no group panel, so grouping comes only from
        /// GroupDescriptors. In Telerik, true shows a panel that column headers can be dragged onto
        /// to group the rows.
        /// </summary>
        public static readonly DependencyProperty ShowGroupPanelProperty = DependencyProperty.Register(
            nameof(ShowGroupPanel), typeof(bool), typeof(GridViewDataControl), new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty ScrollModeProperty = DependencyProperty.Register(
            nameof(ScrollMode), typeof(ScrollUpdateMode), typeof(GridViewDataControl),
            new FrameworkPropertyMetadata(ScrollUpdateMode.RealTime, (d, e) => ((GridViewDataControl)d).ApplyScrollMode()));

        private static GroupStyle defaultGroupStyle;

        private readonly GridViewColumnCollection columns = new GridViewColumnCollection();
        private readonly SortDescriptorCollection sortDescriptors = new SortDescriptorCollection();
        private readonly GroupDescriptorCollection groupDescriptors = new GroupDescriptorCollection();
        private readonly DataItemCollection items;
        private readonly Dictionary<string, SortingState> sortStates = new Dictionary<string, SortingState>(StringComparer.Ordinal);
        private bool syncingColumns;
        private bool applyingDescriptors;

        public GridViewDataControl()
        {
            items = new DataItemCollection(base.Items);
            base.Columns.CollectionChanged += OnDataGridColumnsChanged;
            columns.CollectionChanged += OnColumnsChanged;
            sortDescriptors.CollectionChanged += OnDescriptorsChanged;
            groupDescriptors.CollectionChanged += OnDescriptorsChanged;
        }

        /// <summary>
        /// Raised before a header click sorts; replaces DataGrid.Sorting.
        /// </summary>
        public new event EventHandler<GridViewSortingEventArgs> Sorting;

        /// <summary>
        /// Raised when a row is double-clicked or Enter is pressed on it.
        /// </summary>
        public event EventHandler<RowEventArgs> RowActivated;

        /// <summary>
        /// Raised when a search panel is shown or hidden (the stand-in grid hosts none, so it is not raised).
        /// </summary>
        public event EventHandler<VisibilityChangedEventArgs> SearchPanelVisibilityChanged;

        /// <summary>
        /// The rows' source; besides any IEnumerable it takes an IListSource such as a DataTable.
        /// </summary>
        public new object ItemsSource
        {
            get { return base.ItemsSource; }
            set
            {
                if (value == null || value is IEnumerable)
                {
                    base.ItemsSource = (IEnumerable)value;
                }
                else if (value is IListSource listSource)
                {
                    base.ItemsSource = listSource.GetList();
                }
                else
                {
                    throw new ArgumentException("ItemsSource must be an IEnumerable or an IListSource.", nameof(value));
                }
            }
        }

        public new GridViewColumnCollection Columns
        {
            get { return columns; }
        }

        public new DataItemCollection Items
        {
            get { return items; }
        }

        public SortDescriptorCollection SortDescriptors
        {
            get { return sortDescriptors; }
        }

        public GroupDescriptorCollection GroupDescriptors
        {
            get { return groupDescriptors; }
        }

        public IKeyboardCommandProvider KeyboardCommandProvider { get; set; }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public bool ShowGroupPanel
        {
            get { return (bool)GetValue(ShowGroupPanelProperty); }
            set { SetValue(ShowGroupPanelProperty, value); }
        }

        public ScrollUpdateMode ScrollMode
        {
            get { return (ScrollUpdateMode)GetValue(ScrollModeProperty); }
            set { SetValue(ScrollModeProperty, value); }
        }

        internal virtual GridViewRow CreateRow()
        {
            return new GridViewRow();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ApplyScrollMode();
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return CreateRow();
        }

        protected virtual void OnRowActivated(RowEventArgs e)
        {
            RowActivated?.Invoke(this, e);
        }

        protected virtual void OnSearchPanelVisibilityChanged(VisibilityChangedEventArgs e)
        {
            SearchPanelVisibilityChanged?.Invoke(this, e);
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            var source = e.OriginalSource as DependencyObject;
            if (FindAncestor<System.Windows.Controls.Primitives.DataGridColumnHeader>(source) != null)
            {
                return;
            }

            GridViewRowItem row = FindAncestor<GridViewRowItem>(source);
            if (row != null)
            {
                OnRowActivated(new RowEventArgs(row));
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                GridViewRowItem row = FindAncestor<GridViewRowItem>(e.OriginalSource as DependencyObject);
                if (row != null)
                {
                    OnRowActivated(new RowEventArgs(row));
                }
            }

            base.OnKeyDown(e);

            IKeyboardCommandProvider provider = KeyboardCommandProvider;
            IEnumerable<ICommand> commands = provider?.ProvideCommandsForKey(e.Key);
            if (commands == null)
            {
                return;
            }

            bool executed = false;
            foreach (ICommand command in commands.ToList())
            {
                if (command != null && command.CanExecute(null))
                {
                    command.Execute(null);
                    executed = true;
                }
            }

            if (executed)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// A header click: cycles the column None, Ascending, Descending, lets Sorting handlers change or
        /// cancel that, then applies it through SortDescriptors.
        /// </summary>
        protected override void OnSorting(DataGridSortingEventArgs eventArgs)
        {
            if (!(eventArgs.Column is GridViewColumn column))
            {
                base.OnSorting(eventArgs);
                return;
            }

            eventArgs.Handled = true;

            SortingState oldState = column.SortingState;
            SortingState proposed = oldState == SortingState.None ? SortingState.Ascending
                : oldState == SortingState.Ascending ? SortingState.Descending
                : SortingState.None;
            bool multiple = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;

            var args = new GridViewSortingEventArgs(column, this, oldState, proposed, multiple);
            Sorting?.Invoke(this, args);

            if (!args.IsMultipleColumnSorting)
            {
                foreach (GridViewColumn other in columns.Where(c => c != column))
                {
                    SetSortingState(other, SortingState.None);
                }
            }

            if (args.Cancel)
            {
                // The handler sorted the data itself; the header shows the state it chose.
                SetSortingState(column, args.IsNewSortingStateSet ? args.NewSortingState : oldState);
                return;
            }

            sortDescriptors.SuspendNotifications();
            try
            {
                for (int i = sortDescriptors.Count - 1; i >= 0; i--)
                {
                    if (!args.IsMultipleColumnSorting || IsSortOf(sortDescriptors[i], column))
                    {
                        sortDescriptors.RemoveAt(i);
                    }
                }

                if (args.NewSortingState != SortingState.None)
                {
                    sortDescriptors.Add(new ColumnSortDescriptor
                    {
                        Column = column,
                        SortDirection = args.NewSortingState == SortingState.Descending ? ListSortDirection.Descending : ListSortDirection.Ascending,
                    });
                }
            }
            finally
            {
                // Raises one Reset if anything changed, which applies the descriptors.
                sortDescriptors.ResumeNotifications();
            }
        }

        /// <summary>
        /// Generated columns become GridViewDataColumns bound to the property, named after it.
        /// </summary>
        protected override void OnAutoGeneratingColumn(DataGridAutoGeneratingColumnEventArgs e)
        {
            if (e.Column != null && !(e.Column is GridViewColumn))
            {
                var column = new GridViewDataColumn
                {
                    Header = e.Column.Header,
                    DataType = e.PropertyType,
                    IsReadOnly = e.Column.IsReadOnly,
                    DataMemberBinding = new Binding(e.PropertyName) { Mode = BindingMode.OneWay },
                };
                e.Column = column;
            }

            base.OnAutoGeneratingColumn(e);
        }

        protected override void OnAutoGeneratedColumns(EventArgs e)
        {
            base.OnAutoGeneratedColumns(e);
            RestoreColumnSortStates();
            ApplyDescriptors(false);
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);

            // DataGrid drops its sort when the source changes; descriptors and header states stay, as in Telerik.
            RestoreColumnSortStates();
            ApplyDescriptors(false);
        }

        private static bool IsSortOf(ISortDescriptor descriptor, GridViewColumn column)
        {
            return descriptor is ColumnSortDescriptor columnSort
                && columnSort.Column != null
                && (columnSort.Column == column || string.Equals(columnSort.Column.UniqueName, column.UniqueName, StringComparison.Ordinal));
        }

        private void SetSortingState(GridViewColumn column, SortingState state)
        {
            column.SortingState = state;
            string name = column.UniqueName;
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            sortStates[name] = state;

            // A handler may have set a new ItemsSource, which generates the columns again.
            GridViewColumn live = columns[name];
            if (live != null && live != column)
            {
                live.SortingState = state;
            }
        }

        private void RestoreColumnSortStates()
        {
            foreach (GridViewColumn column in columns)
            {
                string name = column.UniqueName;
                column.SortingState = !string.IsNullOrEmpty(name) && sortStates.TryGetValue(name, out SortingState state)
                    ? state
                    : column.SortingState;
            }
        }

        private GridViewColumn ResolveColumn(GridViewColumn column)
        {
            if (column == null || base.Columns.Contains(column))
            {
                return column;
            }

            // A descriptor may still point at a column that was generated again for a new ItemsSource.
            return columns[column.UniqueName] ?? column;
        }

        private void OnDescriptorsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ApplyDescriptors(true);
        }

        /// <summary>
        /// Writes GroupDescriptors and SortDescriptors into the items view's GroupDescriptions and
        /// SortDescriptions, and shows the sort in the column headers.
        /// </summary>
        private void ApplyDescriptors(bool resetColumnStates)
        {
            if (applyingDescriptors)
            {
                return;
            }

            applyingDescriptors = true;
            try
            {
                ItemCollection view = base.Items;
                var sortedColumns = new List<KeyValuePair<GridViewColumn, SortingState>>();

                bool nothingToDo = sortDescriptors.Count == 0 && groupDescriptors.Count == 0
                    && view.SortDescriptions.Count == 0 && view.GroupDescriptions.Count == 0;
                if (!nothingToDo)
                {
                    using (view.DeferRefresh())
                    {
                        view.SortDescriptions.Clear();
                        view.GroupDescriptions.Clear();

                        foreach (ColumnGroupDescriptor group in groupDescriptors.OfType<ColumnGroupDescriptor>())
                        {
                            string member = ResolveColumn(group.Column)?.GetSortMemberName();
                            if (string.IsNullOrEmpty(member))
                            {
                                continue;
                            }

                            view.GroupDescriptions.Add(new PropertyGroupDescription(member));
                            if (group.SortDirection.HasValue)
                            {
                                view.SortDescriptions.Add(new SortDescription(member, group.SortDirection.Value));
                            }
                        }

                        foreach (ColumnSortDescriptor sort in sortDescriptors.OfType<ColumnSortDescriptor>())
                        {
                            GridViewColumn column = ResolveColumn(sort.Column);
                            string member = column?.GetSortMemberName();
                            if (string.IsNullOrEmpty(member))
                            {
                                continue;
                            }

                            view.SortDescriptions.Add(new SortDescription(member, sort.SortDirection));
                            sortedColumns.Add(new KeyValuePair<GridViewColumn, SortingState>(
                                column, sort.SortDirection == ListSortDirection.Descending ? SortingState.Descending : SortingState.Ascending));
                        }
                    }
                }

                if (resetColumnStates)
                {
                    foreach (GridViewColumn column in columns)
                    {
                        SetSortingState(column, SortingState.None);
                    }
                }

                foreach (KeyValuePair<GridViewColumn, SortingState> pair in sortedColumns)
                {
                    SetSortingState(pair.Key, pair.Value);
                }

                UpdateGroupStyle();
            }
            finally
            {
                applyingDescriptors = false;
            }
        }

        private void UpdateGroupStyle()
        {
            GroupStyle style = DefaultGroupStyle;
            if (groupDescriptors.Count > 0)
            {
                if (GroupStyle.Count == 0)
                {
                    GroupStyle.Add(style);
                }
            }
            else if (GroupStyle.Contains(style))
            {
                GroupStyle.Remove(style);
            }
        }

        private static GroupStyle DefaultGroupStyle
        {
            get
            {
                if (defaultGroupStyle == null)
                {
                    var text = new FrameworkElementFactory(typeof(TextBlock));
                    text.SetBinding(TextBlock.TextProperty, new Binding("Name"));
                    text.SetValue(TextBlock.FontWeightProperty, FontWeights.SemiBold);
                    text.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 6, 4, 2));
                    var template = new DataTemplate { VisualTree = text };
                    template.Seal();
                    defaultGroupStyle = new GroupStyle { HeaderTemplate = template };
                }

                return defaultGroupStyle;
            }
        }

        private void OnDataGridColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (syncingColumns)
            {
                return;
            }

            syncingColumns = true;
            try
            {
                columns.ResetTo(base.Columns.OfType<GridViewColumn>());
            }
            finally
            {
                syncingColumns = false;
            }
        }

        private void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (syncingColumns)
            {
                return;
            }

            syncingColumns = true;
            try
            {
                ObservableCollection<DataGridColumn> gridColumns = base.Columns;
                for (int i = gridColumns.Count - 1; i >= 0; i--)
                {
                    if (gridColumns[i] is GridViewColumn column && !columns.Contains(column))
                    {
                        gridColumns.RemoveAt(i);
                    }
                }

                foreach (GridViewColumn column in columns)
                {
                    if (!gridColumns.Contains(column))
                    {
                        gridColumns.Add(column);
                    }
                }
            }
            finally
            {
                syncingColumns = false;
            }
        }

        private void ApplyScrollMode()
        {
            bool deferred = ScrollMode == ScrollUpdateMode.Deferred;
            ScrollViewer.SetIsDeferredScrollingEnabled(this, deferred);
            if (GetTemplateChild("DG_ScrollViewer") is ScrollViewer scrollViewer)
            {
                scrollViewer.IsDeferredScrollingEnabled = deferred;
            }
        }

        private static T FindAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null)
            {
                if (element is T match)
                {
                    return match;
                }

                element = element is Visual || element is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(element)
                    : LogicalTreeHelper.GetParent(element);
            }

            return null;
        }
    }
}

namespace Telerik.Windows.Controls.GridView.SearchPanel
{
    using System.Windows.Input;

    public static class GridViewSearchPanelCommands
    {
        /// <summary>
        /// Empties the search panel's text (handled by <see cref="GridViewSearchPanel"/>).
        /// </summary>
        public static RoutedUICommand ClearSearchValue { get; } = new RoutedUICommand(
            "ClearSearchValue", "ClearSearchValue", typeof(GridViewSearchPanelCommands));
    }
}
