/*
 * Window that shows an event log view model in a results grid. It selects the first row on load
 * and whenever a TaggedValue tagged "ContinuousReportMode" arrives through the weak reference
 * messenger. Hiding the grid's search panel clears its search text.
 */
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.GridView.SearchPanel;

namespace Views;

[Guid("A8D76BFE-4BCA-4D0B-B14B-EC6E4B4DFF21")]
public sealed partial class SearchableGridView : ChromeWindow
{
    public SearchableGridView()
    {
        InitializeComponent();
        DataContext = new EventLogViewModel();
        RegisterMessages();
    }

    private void RegisterMessages()
    {
        // The weak messenger holds this window only weakly, so the registration does not keep a
        // closed window alive.
        WeakReferenceMessenger.Default.Register<TaggedValue>(this, (_, m) =>
        {
            if (m.Tag == "ContinuousReportMode")
                SelectFirstFilter();
        });
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        SelectFirstFilter();
    }

    private void SelectFirstFilter()
    {
        var grid = ResultsGrid;
        // Selection changes only for a ListCollectionView with at least one item; any other
        // source, or an empty one, leaves the selection as it is.
        if (grid.ItemsSource is ListCollectionView { Count: > 0 } itemsSource)
            grid.SelectedItem = itemsSource.GetItemAt(0);
    }

    private void SearchPanel_VisibilityChanged(object? sender, VisibilityChangedEventArgs e)
    {
        // The clear command targets the first search panel found inside the grid; if there is
        // none, the target passed is null.
        if (e.NewVisibility == Visibility.Collapsed)
            (GridViewSearchPanelCommands.ClearSearchValue as RoutedUICommand)?.Execute(default, ResultsGrid.ChildrenOfType<GridViewSearchPanel>().FirstOrDefault());
    }
}
