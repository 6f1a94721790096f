using PermissionsReporter.Model;

namespace Views;

public sealed partial class ExclusionWindow
{
    public ExclusionWindow(Exclusion item)
    {
        InitializeComponent();

        // The dialog binds to a view model wrapping the given exclusion.
        ExclusionViewModel model = new(item);
        DataContext = model;

    }

    private void Ok_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // Enter leaves the focus in a text box; taking it commits the box's text before SaveCommand runs.
        ((System.Windows.UIElement)sender).Focus();
    }
}
