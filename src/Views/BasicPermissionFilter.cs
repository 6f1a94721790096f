/*
 * Exposes a filter rule's stored value as a basic permission type for binding, reading FullControl
 * when nothing is stored and notifying after each write.
 */
using PermissionsReporter.Model;

namespace Views
{
    public sealed class BasicPermissionFilter(FilterRule filter) : FilterRuleViewModel2(filter)
    {
        public BasicPermissionType BasicPermissions
        {
            get => (BasicPermissionType)(filterRule.FilterValue.Value ?? BasicPermissionType.FullControl);
            set
            {
                if (filterRule.FilterValue.Value != (object)value)
                {
                    filterRule.FilterValue.Value = value;
                    OnPropertyChanged(nameof(BasicPermissions));
                }
            }
        }
    }
}
