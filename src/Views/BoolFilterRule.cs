/*
 * Wraps a filter rule's stored value as a boolean and its inverse, both bindable.
 */
using PermissionsReporter.Model;

namespace Views;

public sealed class BoolFilterRule : kj
{
    public BoolFilterRule(FilterRule filterRule) : base(filterRule)
    {
    }

    public bool FilterBool
    {
        // An unset (null) value reads as true, so FilterBoolNegative then reads false.
        get => (bool)(bvv.FilterValue.Value ?? true);
        set
        {
            bvv.FilterValue.Value = value;
            base.OnPropertyChanged(StringLookup.xi(-225805310));
        }
    }
    
    public bool FilterBoolNegative
    {
        get => !FilterBool;
        set => FilterBool = !value;
    }
}
