/*
 * Represents one condition in a filter tree: a criteria, the data type and operator it is compared
 * with, a value, extra options and a lazily built editor view. Assigning FilterCriteria resets the
 * data type, operator, value and options to that criteria's defaults and drops the cached view, so
 * the next read of FilterCriteriaView builds the matching control. The owning FilterRuleGroup
 * supplies the logical operator and carries out removal. Equality and hashing cover only the
 * criteria, data type, operator, options and value.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using CommunityToolkit.Mvvm.Input;
using PermissionsReporter.Core;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Strings;
using Views;

namespace PermissionsReporter.Model;

/// <summary>
/// The enum types listed here can end up boxed inside FilterValue.Value, which is typed object, so
/// the serializer is told about them.
/// </summary>
[KnownType(typeof(FilterPermsMatchFields))]
[KnownType(typeof(BasicPermissionType))]
[KnownType(typeof(ApplyScope))]
[KnownType(typeof(SecurityPrincipalDetails.PrincipalType))]
[KnownType(typeof(SecurityPrincipalInfo.SidType))]
[KnownType(typeof(FileSystemRights))]
public class FilterRule : ObservableObject
{
	/// <summary>
	/// FilterCriteria is assigned first because its setter runs SyncToFilterCriteria here, since
	/// the private constructor has already used up the initial pass. The data type, operator and
	/// value given by the caller are then set over those defaults.
	/// </summary>
	public FilterRule(FilterDataType dataType, FilterOperator op, FilterValue value, FilterCriteria crit) : this()
	{
		FilterCriteria = crit;
		FilterDataType = dataType;
		FilterOperator = op;
		FilterValue = value;
		FilterOptions.Value = FilterPermsMatchFields.All;
	}
	
	public FilterRule(FilterRuleGroup parentGroup) : this()
	{
		ParentGroup = parentGroup;
	}

	// Prevent evaluation of setter invoking SyncToFilterCriteria() at initial load of default FilterCriteria.AccountName
	private bool _initial = true;

	/// <summary>
	/// The first criteria assignment only clears _initial, so the defaults set below are not reset
	/// by SyncToFilterCriteria.
	/// </summary>
	private FilterRule()
	{
		ParentGroup = null;
		FilterCriteria = FilterCriteria.AccountName;
		FilterDataType = FilterDataType.String;
		FilterOperator = FilterOperator.IsEqualTo;
		FilterValue = new FilterValue(string.Empty);
		FilterOptions = new FilterValue();
		_filterCriteriaView = null;
		RemoveRuleCommand = new RelayCommand(RemoveRule);
	}

	public FilterRuleGroup? ParentGroup { get; set; }

	[IgnoreDataMember]
	public RelayCommand RemoveRuleCommand { get; set; }

	private FilterCriteria _filterCriteria;
	public FilterCriteria FilterCriteria { get => _filterCriteria; 
		set
		{
			if (_filterCriteria != value)
			{
				_filterCriteria = value;
				OnPropertyChanged(nameof(PermissionsReporter.Model.FilterRule.FilterCriteria));
			}

			// This runs even when the value did not change, so reassigning the same criteria still
			// resets the value, operator and options.
			if (!_initial)
			{
				SyncToFilterCriteria();
			}
			else
			{
				_initial = false;
			}
			FilterCriteriaView = null; // A new view is built for the criteria, from the values just reset for it
		} 
	}


	/*
	 * SyncToFilterCriteria(): Deals with updating the FilterValue when the FilterCriteria is changed.
	 */
	private void SyncToFilterCriteria()
	{
		// New FilterValue instances replace the old ones rather than being cleared, so any other
		// holder of the previous objects does not see them change. For example, switching to
		// PermissionBasic leaves data type PermissionsBasic, operator Contains and value
		// FullControl.
		FilterValue = new FilterValue();
		FilterOptions = new FilterValue();
		FilterOperator = FilterOperator.IsEqualTo;
		switch (FilterCriteria)
		{
			// string rules
			case FilterCriteria.AccountName:
			case FilterCriteria.AccountNameInGroup:
			case FilterCriteria.AccountSid:
			case FilterCriteria.AccountSidInGroup:
			case FilterCriteria.DomainNameDns:
			case FilterCriteria.DomainNameNetbios:
			case FilterCriteria.DomainSid:
			case FilterCriteria.DisplayName:
			case FilterCriteria.DisplayNameInGroup:
			case FilterCriteria.FolderOwner:
			case FilterCriteria.FolderOwnerSid:
			case FilterCriteria.HistoricalSid:
				FilterDataType = FilterDataType.String;
				FilterValue.Value = string.Empty;
				break;
			case FilterCriteria.AccountType:
			case FilterCriteria.AccountTypeInGroup:
				FilterDataType = FilterDataType.AccountType;
				FilterValue.Value = SecurityPrincipalDetails.PrincipalType.User;
				break;
			case FilterCriteria.ApplyScope:
				FilterDataType = FilterDataType.ApplyScope;
				FilterValue.Value = ApplyScope.ThisFolderOnly;
				break;
			case FilterCriteria.PermissionBasic:
				FilterDataType = FilterDataType.PermissionsBasic;
				FilterOperator = FilterOperator.Contains;
				FilterValue.Value = BasicPermissionType.FullControl;
				break;
			case FilterCriteria.PermissionAdvanced:
				FilterDataType = FilterDataType.PermissionsAdvanced;
				FilterOperator = FilterOperator.Contains;
				FilterValue.Value = FileSystemRights.FullControl;
				break;
			// Only these two criteria get a FilterOptions value; every other branch leaves the
			// options holding null.
			case FilterCriteria.PermissionsMatchParent:
			case FilterCriteria.PermissionsMatchParentInclusive:
				FilterDataType = FilterDataType.Boolean;
				FilterValue.Value = true;
				FilterOptions.Value = FilterPermsMatchFields.All;
				break;
			case FilterCriteria.AccountEnabled:
			case FilterCriteria.PermissionsAllowAccess:
			case FilterCriteria.PermissionsDenyAccess:
			case FilterCriteria.IsInherited:
			case FilterCriteria.FolderInherits:
			case FilterCriteria.GroupEmpty:
			case FilterCriteria.SidLookupFailed:
			case FilterCriteria.SidWellKnown:
			case FilterCriteria.AccountEnabledInGroup:
			case FilterCriteria.IsHistoricalSid:
			case FilterCriteria.FolderHasExplicitPermissions:
				FilterDataType = FilterDataType.Boolean;
				FilterValue.Value = true;
				break;
			case FilterCriteria.FolderPermissionsList:
				FilterDataType = FilterDataType.String;
				FilterOperator = FilterOperator.Contains;
				FilterValue.Value = string.Empty;
				break;
			// Any criteria not listed throws, so each FilterCriteria member needs a branch here
			// and in BuildFilterControl.
			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// Checks if FilterRule IsConfigured
	/// </summary>
	public bool IsConfigured()
	{
		// A null value or a blank string counts as unconfigured, and any other value, including
		// false or an enum, counts as configured. For example, "  " gives false, while Boolean
		// false gives true.
		return FilterValue.Value switch
		{
			null => false,
			string s => !string.IsNullOrWhiteSpace(s),
			_ => true
		};
	}

	/// <summary>
	/// Checks if FilterOperator IsNegating
	/// </summary>
	public bool IsNegating() =>
	   FilterOperator switch
	   {
		   FilterOperator.IsNotEqualTo
		   or FilterOperator.DoesNotContain
		   or FilterOperator.DoesNotBeginWith
		   or FilterOperator.DoesNotEndWith
		   or FilterOperator.DoesNotMatchWildcardPattern => true,
		   _ => false
	   };

	public FilterDataType FilterDataType { get; set; }

	/// <summary>
	/// Read from the owning group, falling back to And for a rule with no parent.
	/// </summary>
	public FilterLogicalOperator FilterLogicalOperator => ParentGroup?.FilterLogicalOperator ?? FilterLogicalOperator.And;

    public FilterOperator FilterOperator { get; set; }

	public FilterValue FilterValue { get; set; }

	public FilterValue FilterOptions { get; set; }

    private IFilterRuleView? _filterCriteriaView;

    [IgnoreDataMember]
	public IFilterRuleView? FilterCriteriaView
	{
		// Built on the first read after the field becomes null. The FilterCriteria setter nulls it
		// and raises a change, so bound UI re-reads it and gets a control for the new criteria.
		get => _filterCriteriaView ??= BuildFilterControl();

		set
		{
			if (_filterCriteriaView != value)
			{
				_filterCriteriaView = value;
				OnPropertyChanged(nameof(PermissionsReporter.Model.FilterRule.FilterCriteriaView));
			}
		}
	}

	/*
	 * BuildFilterControl():  In a nutshell we are returning
	 * customized display filter controls based on which filtering
	 * criteria we have chosen e.g Permission as Criteria, will return
	 * a customized control displaying specific filtering options.
	 *
	 */
	private IFilterRuleView BuildFilterControl()
	{
		// The account, owner, domain and SID criteria all use AdObjectPickerView and differ only
		// in the chooser type passed in.
		switch (FilterCriteria)
		{
			case FilterCriteria.AccountName:
			case FilterCriteria.AccountNameInGroup:
			case FilterCriteria.FolderOwner:
				return new AdObjectPickerView(this, AdvancedPrincipalFilterVM.AdChooserType.AccountName);

			case FilterCriteria.DomainNameDns:
			case FilterCriteria.DomainNameNetbios:
			case FilterCriteria.DomainSid:
			case FilterCriteria.HistoricalSid:
				return new AdObjectPickerView(this, AdvancedPrincipalFilterVM.AdChooserType.None);

			case FilterCriteria.DisplayName:
			case FilterCriteria.DisplayNameInGroup:
				return new AdObjectPickerView(this, AdvancedPrincipalFilterVM.AdChooserType.DisplayName);

			case FilterCriteria.AccountEnabled:
			case FilterCriteria.PermissionsAllowAccess:
			case FilterCriteria.PermissionsDenyAccess:
			case FilterCriteria.IsInherited:
			case FilterCriteria.FolderInherits:
			case FilterCriteria.GroupEmpty:
			case FilterCriteria.SidLookupFailed:
			case FilterCriteria.SidWellKnown:
			case FilterCriteria.AccountEnabledInGroup:
			case FilterCriteria.IsHistoricalSid:
			case FilterCriteria.FolderHasExplicitPermissions:
				return new FilterRuleView5(this);

			case FilterCriteria.ApplyScope:
				return new FilterRuleView4(this);

			case FilterCriteria.AccountType:
			case FilterCriteria.AccountTypeInGroup:
				return new FilterRuleView3(this);

			case FilterCriteria.PermissionBasic:
				return new FilterRuleView(this);

			case FilterCriteria.PermissionAdvanced:
				return new FilterRuleSummaryView(this);

			case FilterCriteria.AccountSid:
			case FilterCriteria.AccountSidInGroup:
			case FilterCriteria.FolderOwnerSid:
				return new AdObjectPickerView(this, AdvancedPrincipalFilterVM.AdChooserType.Sid);

			case FilterCriteria.FolderPermissionsList:
				return new FilterRuleView2(this);

			case FilterCriteria.PermissionsMatchParent:
			case FilterCriteria.PermissionsMatchParentInclusive:
				// The options are filled before the control is built, which covers any rule whose
				// options do not already hold a FilterPermsMatchFields value.
				EnsureMatchFieldsOption();
				return new FilterRuleEditView(this);

			default:
				throw new InvalidEnumArgumentException();
		}
	}

	public void EnsureMatchFieldsOption()
	{
		// Replaces the options with All when FilterOptions is null or holds anything other than a
		// FilterPermsMatchFields; an existing match-fields choice is kept.
		if (FilterOptions?.Value is not FilterPermsMatchFields)
		{
			FilterOptions = new FilterValue(FilterPermsMatchFields.All);
		}
    }

	/// <summary>
	/// A rule with no parent group has nothing to be removed from, so the command does nothing.
	/// </summary>
	private void RemoveRule() => ParentGroup?.RemoveRule(this);

	public override bool Equals(object? obj)
	{
		if (obj is null)
		{
			return false;
		}

		if (ReferenceEquals(this, obj))
		{
			return true;
		}

		// An exact type match is required, so a derived rule never equals a base FilterRule.
		return obj.GetType() == GetType() && Equals((FilterRule)obj);
	}

	protected bool Equals(FilterRule other)
	{
		// ParentGroup and the view are left out, so identical rules in different groups are equal;
		// options and values compare through FilterValue.Equals.
		return FilterCriteria == other.FilterCriteria && FilterDataType == other.FilterDataType && FilterOperator == other.FilterOperator && Equals(FilterOptions, other.FilterOptions) && Equals(FilterValue, other.FilterValue);
	} 

	/// <summary>
	/// GroupEmpty is listed here but not in RequiresGroupMemberMatching, so it needs member
	/// expansion without matching on member fields.
	/// </summary>
	public bool RequiresGroupMemberExpansion()
	{
		return FilterCriteria switch
		{
			FilterCriteria.AccountNameInGroup
			or FilterCriteria.AccountSidInGroup
			or FilterCriteria.GroupEmpty
			or FilterCriteria.DisplayNameInGroup
			or FilterCriteria.AccountEnabledInGroup
			or FilterCriteria.AccountTypeInGroup => true,
			_ => false
		};
	}

	public bool RequiresGroupMemberMatching()
	{
		return FilterCriteria switch
		{
			FilterCriteria.AccountNameInGroup
			or FilterCriteria.AccountSidInGroup
			or FilterCriteria.DisplayNameInGroup
			or FilterCriteria.AccountEnabledInGroup
			or FilterCriteria.AccountTypeInGroup => true,
			_ => false
		};
	}

	/// <summary>
	/// Hashes the same five fields that Equals compares, so equal rules get equal hash codes.
	/// </summary>
	public override int GetHashCode()
	{
		HashCode hashCode = new();
		hashCode.Add(FilterCriteria);
		hashCode.Add(FilterDataType);
		hashCode.Add(FilterOperator);
		hashCode.Add(FilterValue);
		hashCode.Add(FilterOptions);
		return hashCode.ToHashCode();
	}
}
