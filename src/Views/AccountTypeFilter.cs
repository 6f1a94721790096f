/*
 * Exposes a filter rule's stored value as a principal type for binding, reading None when nothing
 * is stored and raising a change notification after a new value is written.
 */
using System.Windows;
using PermissionsReporter.Model;

namespace Views
{
    public sealed class AccountTypeFilter(FilterRule filter) : FilterRuleViewModel2(filter)
    {
        public PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType AccountType
        {
            get => (PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType)(filterRule.FilterValue.Value ?? PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.None);
            set
            {
                if (filterRule.FilterValue.Value != (object)value)
                {
                    filterRule.FilterValue.Value = value;
                    OnPropertyChanged(nameof(AccountType));
                }
            }
        }
    }
}
