/*
 * Exposes a filter rule's stored FilterValue.Value as a principal type for binding: the getter
 * falls back to User when the value is null, and the setter stores the new value and raises a
 * property change.
 */
namespace Views;

public sealed class AccountTypeFilterViewModel : ho
{
    public AccountTypeFilterViewModel(PermissionsReporter.Model.FilterRule filterRule) : base(filterRule)
    {
        return;
    }
    public PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType AccountType
    {
        get
        {
            return (PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType)(bqc.FilterValue.Value ?? PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.User);
        }
        set
        {
            if (bqc.FilterValue.Value != (object)value)
            {
                bqc.FilterValue.Value = value;
                base.OnPropertyChanged(StringLookup.chd(-492065976));
                return;
            }
            return;
        }
    }
}
