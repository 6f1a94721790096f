/*
 * Shows a filter rule editor; the constructor that takes a rule binds the rule through a
 * BooleanFilterViewModel as the data context.
 */
namespace Permissions.Views;

using System.Windows.Controls;

using PermissionsReporter.Model;

/// <summary>
/// Interaction logic for FilterRuleEditor.xaml
/// </summary>
public sealed partial class FilterRuleEditor : UserControl, IFilterEditor
{
    public FilterRuleEditor()
    {
        this.InitializeComponent();
    }

    public FilterRuleEditor( FilterRule filterRule )
        : this()
    {
        DataContext = new BooleanFilterViewModel( filterRule );
    }
}
