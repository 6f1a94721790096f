/*
 * Lists the criteria a filter condition can test, each with a resource key for its localized label
 * and an Order value. Order values 0 through 30 each appear exactly once, but they do not follow
 * declaration positions. Sorting by Order places each criterion beside its in-group variant, for
 * example AccountName, AccountNameInGroup, DisplayName, DisplayNameInGroup as 0 to 3, even where
 * their numeric values are far apart.
 */
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Utility;
namespace PermissionsReporter.Model
{
	/// <summary>
	/// Byte-backed values follow declaration order, from AccountName at 0 to
	/// FolderHasExplicitPermissions at 30. Inserting or moving a member shifts the numeric value of
	/// every member after it.
	/// </summary>
	public enum FilterCriteria : byte
	{
		[LocalizedDescription("FilterCriteriaAccountName", typeof(Strings.EnumStrings))]
		[Order(0)]
		AccountName,
		
		[LocalizedDescription("FilterCriteriaAccountNameInGroup", typeof(Strings.EnumStrings))]
		[Order(1)]
		AccountNameInGroup,
		
		[LocalizedDescription("FilterCriteriaAccountSid", typeof(Strings.EnumStrings))]
		[Order(4)]
		AccountSid,
		
		[LocalizedDescription("FilterCriteriaAccountSidInGroup", typeof(Strings.EnumStrings))]
		[Order(5)]
		AccountSidInGroup,
		
		[LocalizedDescription("FilterCriteriaAccountType", typeof(Strings.EnumStrings))]
		[Order(6)]
		AccountType,
		
		[LocalizedDescription("FilterCriteriaAccountEnabled", typeof(Strings.EnumStrings))]
		[Order(8)]
		AccountEnabled,
		
		[LocalizedDescription("FilterCriteriaApplyScope", typeof(Strings.EnumStrings))]
		[Order(10)]
		ApplyScope,
		
		[LocalizedDescription("FilterCriteriaPermissionBasic", typeof(Strings.EnumStrings))]
		[Order(11)]
		PermissionBasic,
		
		[LocalizedDescription("FilterCriteriaPermissionAdvanced", typeof(Strings.EnumStrings))]
		[Order(12)]
		PermissionAdvanced,
		
		[LocalizedDescription("FilterCriteriaPermissionsMatchParent", typeof(Strings.EnumStrings))]
		[Order(14)]
		PermissionsMatchParent,
		
		[LocalizedDescription("FilterCriteriaPermissionsAllowAccess", typeof(Strings.EnumStrings))]
		[Order(15)]
		PermissionsAllowAccess,
		
		[LocalizedDescription("FilterCriteriaPermissionsDenyAccess", typeof(Strings.EnumStrings))]
		[Order(16)]
		PermissionsDenyAccess,
		
		/// <summary>
		/// IsInherited has Order 18, while FolderInherits, declared after it, has 17, so the two
		/// swap places when sorted by Order.
		/// </summary>
		[LocalizedDescription("FilterCriteriaIsInherited", typeof(Strings.EnumStrings))]
		[Order(18)]
		IsInherited,
		
		[LocalizedDescription("FilterCriteriaFolderInherits", typeof(Strings.EnumStrings))]
		[Order(17)]
		FolderInherits,
		
		[LocalizedDescription("FilterCriteriaDomainNameDns", typeof(Strings.EnumStrings))]
		[Order(19)]
		DomainNameDns,
		
		[LocalizedDescription("FilterCriteriaDomainNameNetbios", typeof(Strings.EnumStrings))]
		[Order(20)]
		DomainNameNetbios,
		
		[LocalizedDescription("FilterCriteriaDomainSid", typeof(Strings.EnumStrings))]
		[Order(21)]
		DomainSid,
		
		[LocalizedDescription("FilterCriteriaGroupEmpty", typeof(Strings.EnumStrings))]
		[Order(22)]
		GroupEmpty,
		
		[LocalizedDescription("FilterCriteriaSidLookupFailed", typeof(Strings.EnumStrings))]
		[Order(23)]
		SidLookupFailed,
		
		[LocalizedDescription("FilterCriteriaSidWellKnown", typeof(Strings.EnumStrings))]
		[Order(24)]
		SidWellKnown,
		
		/// <summary>
		/// DisplayName has numeric value 20 but Order 2, so by Order it sits right after
		/// AccountNameInGroup at Order 1, with DisplayNameInGroup following at Order 3.
		/// </summary>
		[LocalizedDescription("FilterCriteriaDisplayName", typeof(Strings.EnumStrings))]
		[Order(2)]
		DisplayName,
		
		[LocalizedDescription("FilterCriteriaDisplayNameInGroup", typeof(Strings.EnumStrings))]
		[Order(3)]
		DisplayNameInGroup,
		
		/// <summary>
		/// AccountEnabledInGroup, value 22, takes Order 9, which places it straight after
		/// AccountEnabled at Order 8.
		/// </summary>
		[LocalizedDescription("FilterCriteriaAccountEnabledInGroup", typeof(Strings.EnumStrings))]
		[Order(9)]
		AccountEnabledInGroup,
		
		[LocalizedDescription("FilterCriteriaFolderPermissionsList", typeof(Strings.EnumStrings))]
		[Order(25)]
		FolderPermissionsList,
		
		[LocalizedDescription("FilterCriteriaFolderOwner", typeof(Strings.EnumStrings))]
		[Order(26)]
		FolderOwner,
		
		/// <summary>
		/// With value 25 and Order 13, this inclusive form comes just ahead of
		/// PermissionsMatchParent at Order 14.
		/// </summary>
		[LocalizedDescription("FilterCriteriaPermissionsMatchParentInclusive", typeof(Strings.EnumStrings))]
		[Order(13)]
		PermissionsMatchParentInclusive,
		
		/// <summary>
		/// AccountTypeInGroup, value 26, takes Order 7, so it follows AccountType at Order 6.
		/// </summary>
		[LocalizedDescription("FilterCriteriaAccountTypeInGroup", typeof(Strings.EnumStrings))]
		[Order(7)]
		AccountTypeInGroup,
		
		[LocalizedDescription("FilterCriteriaFolderOwnerSid", typeof(Strings.EnumStrings))]
		[Order(27)]
		FolderOwnerSid,
		
		/// <summary>
		/// HistoricalSid has Order 29 and IsHistoricalSid, declared after it, has Order 28, so
		/// IsHistoricalSid comes first when sorted by Order.
		/// </summary>
		[LocalizedDescription("FilterCriteriaHistoricalSid", typeof(Strings.EnumStrings))]
		[Order(29)]
		HistoricalSid,
		
		[LocalizedDescription("FilterCriteriaIsHistoricalSid", typeof(Strings.EnumStrings))]
		[Order(28)]
		IsHistoricalSid,
		
		[LocalizedDescription("FilterCriteriaFolderHasExplicitPermissions", typeof(Strings.EnumStrings))]
		[Order(30)]
		FolderHasExplicitPermissions,
		
	}
}
