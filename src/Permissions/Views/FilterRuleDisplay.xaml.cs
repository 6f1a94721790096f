/*
 * Code-behind for a filter rule editor control, which loads its XAML and, when given a FilterRule,
 * binds to a FilterRuleViewModel wrapping that rule.
 */
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Model;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace Permissions.Views
{
    public sealed partial class FilterRuleEditor2 : UserControl, IFilterEditor
    {
        public FilterRuleEditor2()
        {
            InitializeComponent();
        }

        public FilterRuleEditor2(FilterRule filterRule) : this()
        {
            DataContext = new FilterRuleViewModel(filterRule);
        }
    }
}
