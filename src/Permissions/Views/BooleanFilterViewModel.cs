/*
 * Exposes a filter rule as a yes/no choice, fixing the rule to boolean equality and keeping one
 * stored value behind two mirrored properties.
 */
using PermissionsReporter.Model;
using PermissionsReporter.ViewModel;

namespace Permissions.Views;

public sealed class BooleanFilterViewModel : ViewModelBase
{
    private readonly FilterRule _filterRule;

    public BooleanFilterViewModel(FilterRule filterRule)
    {
        _filterRule = filterRule;
        _filterRule.FilterDataType = FilterDataType.Boolean;
        _filterRule.FilterOperator = FilterOperator.IsEqualTo;
        FilterBool = true;
    }
    public bool FilterBool
    {
        // A rule with no value yet reads as true.
        get => _filterRule.FilterValue.Value ?? true;
        set
        {
            _filterRule.FilterValue.Value = value;
            OnPropertyChanged(nameof(FilterBool));
        }
    }

    public bool FilterBoolNegative
    {
        get => !FilterBool;
        set => FilterBool = !value;
    }
}
