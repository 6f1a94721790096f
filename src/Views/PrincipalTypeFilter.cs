/*
 * A principal-type filter that stores the chosen type in the wrapped rule's filter value and reads
 * User when that value is null.
 */
using PermissionsReporter.Model;

namespace Views;

public sealed class PrincipalTypeFilter : kj
{
    public PrincipalTypeFilter(FilterRule rule)
		: base(rule)
	{
	}

    public PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType AccountType
    {
        get
        {
            return (PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType)(bvv.FilterValue.Value ?? ((object)PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.User));
        }
        set
        {
            if (bvv.FilterValue.Value != (object)value)
            {
                bvv.FilterValue.Value = value;
                // Raises change notification only after the new value is stored.
                base.OnPropertyChanged(StringLookup.xi(-225745657));
            }
        }
    }
}
