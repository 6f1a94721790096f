/*
 * Scope filter editor: the rule constructor loads the XAML through this(), then sets an
 * ApplyScopeFilterViewModel over the rule as DataContext.
 */
using PermissionsReporter.Model;
using System.Windows.Controls;

namespace Permissions.Views;

public sealed partial class ApplyScopeFilterView : UserControl, IFilterEditor
{
    public ApplyScopeFilterView()
    {
        this.InitializeComponent();
    }

    public ApplyScopeFilterView(FilterRule rule) : this()
    {
        DataContext = new ApplyScopeFilterViewModel(rule);
    }
}
