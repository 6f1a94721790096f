/*
 * Extends the grid so a template overlay appears over its rows while it has no items and is not
 * busy, and so double-clicking a data cell shows or hides that row's details. The overlay cannot
 * be added in the constructor because the template's visual children do not exist yet. The first
 * layout pass that finds a Grid inside the control adds the overlay, stops listening for layout
 * passes, and from then on every change to Items re-evaluates the overlay's visibility.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace PermissionsReporter.Controls
{
    public class GridViewEx : RadGridView
    {
        /// <summary>
        /// A single presenter is used for the life of the control, and it is added to the template
        /// grid only once.
        /// </summary>
        private readonly ContentPresenter _contentPresenter = new ContentPresenter();

        public GridViewEx()
        {
            // Keeps running on every layout pass until the template's Grid exists; the handler
            // then unsubscribes itself.
            LayoutUpdated += GridViewEx_LayoutUpdated;

            KeyboardCommandProvider = new GridKeyboardCommandProvider(this);
        }

        /// <summary>
        /// This is copied into the presenter only once, on the first layout pass, so assigning it
        /// after that has no effect.
        /// </summary>
        public DataTemplate EmptyDataTemplate { get; set; } = null!;


        #region Events

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            if (RowDetailsTemplate == null)
            {
                return;
            }

            // Double-clicks that start on an element that is not a FrameworkElement cannot be
            // walked up to a cell, so they are ignored.
            if (!(e.OriginalSource is FrameworkElement originalSource))
            {
                return;
            }

            if (e.OriginalSource is RadGlyph)
            {
                return;
            }

            // Header cells are rejected first, so only double-clicks inside data cells reach the
            // toggle.
            if (originalSource.ParentOfType<GridViewHeaderCell>() != null)
            {
                return;
            }

            if (originalSource.ParentOfType<GridViewCell>() == null)
            {
                return;
            }

            // ParentOfType can return null here; ToggleRowDetails simply returns in that case.
            ToggleRowDetails(originalSource.ParentOfType<GridViewRow>());
        }

        #endregion


        #region Methods

        internal static void ToggleRowDetails(GridViewRow row)
        {
            if (row == null)
            {
                return;
            }

            // Visible becomes Collapsed, and any other value becomes Visible.
            row.DetailsVisibility = row.DetailsVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        private void GridViewEx_LayoutUpdated(object? sender, EventArgs e)
        {
            if (this.ChildrenOfType<Grid>().FirstOrDefault() != null)
            {
                LayoutUpdated -= GridViewEx_LayoutUpdated;

                // The presenter is added before the Items subscription, and SetVisibility runs at
                // once to cover items that were already loaded.
                LoadTemplateIntoGridView();
                Items.CollectionChanged += Items_CollectionChanged;
                SetVisibility();
            }
        }
        private void Items_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            SetVisibility();
        }

        private void LoadTemplateIntoGridView()
        {
            // Hit testing is turned off so clicks pass through the overlay to the grid, and
            // DataContext is the grid itself so the template can bind to its properties.
            _contentPresenter.IsHitTestVisible = false;
            _contentPresenter.DataContext = this;
            _contentPresenter.ContentTemplate = EmptyDataTemplate;

            _contentPresenter.SetValue(Grid.RowProperty, 2);
            _contentPresenter.SetValue(Grid.RowSpanProperty, 2);
            _contentPresenter.SetValue(Grid.ColumnSpanProperty, 2);
            // The top margin is chosen once from ShowGroupPanel, so toggling the group panel later
            // does not move the overlay.
            _contentPresenter.SetValue(MarginProperty, new Thickness(0, ShowGroupPanel ? 67 : 27, 0, 0));

            this.ChildrenOfType<Grid>().ElementAt(0).Children.Add(_contentPresenter);
        }

        private void SetVisibility()
        {
            // This is re-evaluated only on Items changes. For example, with 0 items and IsBusy
            // true the overlay stays collapsed until the next collection change.
            _contentPresenter.Visibility = (Items.Count == 0 && !IsBusy) ? Visibility.Visible : Visibility.Collapsed;
        }

        public void ClearItemSource()
        {
            if (ItemsSource != null)
            {
                this.ItemsSource = null;

            }

            // The overlay is collapsed whatever the item count, and it can show again only when
            // SetVisibility next runs.
            _contentPresenter.Visibility = Visibility.Collapsed;
        }

        public void ResetItemsSource(object itemsSource)
        {
            ClearItemSource();
            this.ItemsSource = itemsSource;
        }

        #endregion
    }
}
