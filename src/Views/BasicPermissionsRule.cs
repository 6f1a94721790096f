/*
 * Exposes the stored value of a filter rule as a basic permission type that can be bound, and
 * raises a change notice only when the value really changes.
 */
using PermissionsReporter.Model;

namespace Views;

public sealed class BasicPermissionsRule : FilterRuleViewModel
{
    public BasicPermissionsRule(FilterRule filterRule)
        : base(filterRule)
    {
    }

    public BasicPermissionType BasicPermissions
    {
        // A rule with no stored value reads as FullControl, but nothing is written back until the
        // setter runs.
        get => (BasicPermissionType)(FilterRule.FilterValue.Value ?? BasicPermissionType.FullControl);
        set
        {
            // The comparison is by reference on boxed values, so an equal enum value boxed
            // separately is still written and still notifies.
            if (FilterRule.FilterValue.Value == (object)value)
            {
                return;
            }

            FilterRule.FilterValue.Value = value;
            OnPropertyChanged(nameof(BasicPermissions));
        }
    }
}
