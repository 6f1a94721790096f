/*
 * Presents a filter rule's stored value as a bindable basic permission type.
 */
using PermissionsReporter.Model;

namespace Views;

public sealed class BasicPermissionFilter(FilterRule e) : FilterRuleViewModel(e)
{
    public BasicPermissionType BasicPermissions
    {
        // A null stored value reads as FullControl.
        get => (BasicPermissionType)(Rule.FilterValue.Value ?? BasicPermissionType.FullControl);
        set
        {
            // Equal values raise no change notification.
            if (!Equals(Rule.FilterValue.Value, value))
            {
                Rule.FilterValue.Value = value;
                OnPropertyChanged(nameof(BasicPermissions));
            }
        }
    }
}
