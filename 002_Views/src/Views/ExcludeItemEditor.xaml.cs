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
}
