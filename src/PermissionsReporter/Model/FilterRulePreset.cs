/*
 * Lists thirty ready-made filter rules. Each carries a FilterRuleCategory attribute naming its
 * group and a resource key for its localized label. Values start explicitly at 0 and count up in
 * declaration order. Members of each category are declared together, so every category covers one
 * unbroken range of values. Adding a preset anywhere but the end shifts the value of every preset
 * after it.
 */
using PermissionsReporter.Core.Utility;
namespace PermissionsReporter.Model
{
	public enum FilterRulePreset : int
	{
		/// <summary>
		/// The seven Security presets take values 0 through 6, beginning with
		/// PermissionsAllowingLocalAdminAccounts and ending with
		/// PermissionsExplicitlyDenyingAccess.
		/// </summary>
		[FilterRuleCategory(FilterRuleCategory.Security)]
		[LocalizedDescription("FilterRulePresetPermissionsAllowingLocalAdminAccounts", typeof(Strings.EnumStrings))]
		PermissionsAllowingLocalAdminAccounts = 0,

		[FilterRuleCategory(FilterRuleCategory.Security)]
		[LocalizedDescription("FilterRulePresetPermissionsAllowingDomainAdminAccounts", typeof(Strings.EnumStrings))]
		PermissionsAllowingDomainAdminAccounts,

		[FilterRuleCategory(FilterRuleCategory.Security)]
		[LocalizedDescription("FilterRulePresetPermissionsAllowingFullControlEveryone", typeof(Strings.EnumStrings))]
		PermissionsAllowingFullControlEveryone,

		[FilterRuleCategory(FilterRuleCategory.Security)]
		[LocalizedDescription("FilterRulePresetPermissionsAllowingAnonymousAccess", typeof(Strings.EnumStrings))]
		PermissionsAllowingAnonymousAccess,

		[FilterRuleCategory(FilterRuleCategory.Security)]
		[LocalizedDescription("FilterRulePresetPermissionsAllowingGuestAccess", typeof(Strings.EnumStrings))]
		PermissionsAllowingGuestAccess,

		/// <summary>
		/// PermissionsExplicitlyAllowingAccess (5) and PermissionsExplicitlyDenyingAccess (6) are
		/// the only Security presets whose names include Explicitly.
		/// </summary>
		[FilterRuleCategory(FilterRuleCategory.Security)]
		[LocalizedDescription("FilterRulePresetPermissionsExplicitlyAllowingAccess", typeof(Strings.EnumStrings))]
		PermissionsExplicitlyAllowingAccess,

		[FilterRuleCategory(FilterRuleCategory.Security)]
		[LocalizedDescription("FilterRulePresetPermissionsExplicitlyDenyingAccess", typeof(Strings.EnumStrings))]
		PermissionsExplicitlyDenyingAccess,

		/// <summary>
		/// The five Inheritance presets run from value 7, FoldersNotInheritingPermissions, to value
		/// 11, FoldersWithStaleInheritedPermissions.
		/// </summary>
		[FilterRuleCategory(FilterRuleCategory.Inheritance)]
		[LocalizedDescription("FilterRulePresetFoldersNotInheritingPermissions", typeof(Strings.EnumStrings))]
		FoldersNotInheritingPermissions,

		[FilterRuleCategory(FilterRuleCategory.Inheritance)]
		[LocalizedDescription("FilterRulePresetNonInheritedPermissions", typeof(Strings.EnumStrings))]
		NonInheritedPermissions,

		[FilterRuleCategory(FilterRuleCategory.Inheritance)]
		[LocalizedDescription("FilterRulePresetFoldersWithPermissionsNotMatchingParent", typeof(Strings.EnumStrings))]
		FoldersWithPermissionsNotMatchingParent,

		[FilterRuleCategory(FilterRuleCategory.Inheritance)]
		[LocalizedDescription("FilterRulePresetFoldersWithInconsistentInheritedPermissions", typeof(Strings.EnumStrings))]
		FoldersWithInconsistentInheritedPermissions,

		[FilterRuleCategory(FilterRuleCategory.Inheritance)]
		[LocalizedDescription("FilterRulePresetFoldersWithStaleInheritedPermissions", typeof(Strings.EnumStrings))]
		FoldersWithStaleInheritedPermissions,

		/// <summary>
		/// AccountIdentity holds seven presets with values 12 through 18.
		/// </summary>
		[FilterRuleCategory(FilterRuleCategory.AccountIdentity)]
		[LocalizedDescription("FilterRulePresetPermissionsExplicitlyReferencingUsers", typeof(Strings.EnumStrings))]
		PermissionsExplicitlyReferencingUsers,

		[FilterRuleCategory(FilterRuleCategory.AccountIdentity)]
		[LocalizedDescription("FilterRulePresetPermissionsExplicitlyReferencingGroups", typeof(Strings.EnumStrings))]
		PermissionsExplicitlyReferencingGroups,

		[FilterRuleCategory(FilterRuleCategory.AccountIdentity)]
		[LocalizedDescription("FilterRulePresetPermissionsReferencingServiceAccounts", typeof(Strings.EnumStrings))]
		PermissionsReferencingServiceAccounts,

		[FilterRuleCategory(FilterRuleCategory.AccountIdentity)]
		[LocalizedDescription("FilterRulePresetPermissionsReferencingComputerAccounts", typeof(Strings.EnumStrings))]
		PermissionsReferencingComputerAccounts,

		[FilterRuleCategory(FilterRuleCategory.AccountIdentity)]
		[LocalizedDescription("FilterRulePresetPermissionsDisabledAccounts", typeof(Strings.EnumStrings))]
		PermissionsDisabledAccounts,

		[FilterRuleCategory(FilterRuleCategory.AccountIdentity)]
		[LocalizedDescription("FilterRulePresetPermissionsNotWellKnownSids", typeof(Strings.EnumStrings))]
		PermissionsNotWellKnownSids,

		/// <summary>
		/// PermissionsWithSpecialPermissions is value 18 and is filed under AccountIdentity, not
		/// Security, by its attribute.
		/// </summary>
		[FilterRuleCategory(FilterRuleCategory.AccountIdentity)]
		[LocalizedDescription("FilterRulePresetPermissionsWithSpecialPermissions", typeof(Strings.EnumStrings))]
		PermissionsWithSpecialPermissions,

		/// <summary>
		/// SidHygiene covers values 19 to 21: unresolved accounts, empty groups and historical
		/// SIDs, going by member names.
		/// </summary>
		[FilterRuleCategory(FilterRuleCategory.SidHygiene)]
		[LocalizedDescription("FilterRulePresetPermissionsUnresolvedAccounts", typeof(Strings.EnumStrings))]
		PermissionsUnresolvedAccounts,

		[FilterRuleCategory(FilterRuleCategory.SidHygiene)]
		[LocalizedDescription("FilterRulePresetPermissionsReferencingEmptyGroups", typeof(Strings.EnumStrings))]
		PermissionsReferencingEmptyGroups,

		[FilterRuleCategory(FilterRuleCategory.SidHygiene)]
		[LocalizedDescription("FilterRulePresetPermissionsWithHistoricalSids", typeof(Strings.EnumStrings))]
		PermissionsWithHistoricalSids,

		// Target account analysis
		[FilterRuleCategory(FilterRuleCategory.TargetsAccount)]
		[LocalizedDescription("FilterRulePresetPermissionsExplicitlyReferencingAccount", typeof(Strings.EnumStrings))]
		PermissionsExplicitlyReferencingAccount,

		/// <summary>
		/// TargetsAccount spans values 22 to 29 and begins with
		/// PermissionsExplicitlyReferencingAccount just above, at 22. The allow preset at 23 and
		/// the deny preset at 24 follow.
		/// </summary>
		[FilterRuleCategory(FilterRuleCategory.TargetsAccount)]
		[LocalizedDescription("FilterRulePresetPermissionsExplicitlyAllowingAccountAccess", typeof(Strings.EnumStrings))]
		PermissionsExplicitlyAllowingAccountAccess,

		[FilterRuleCategory(FilterRuleCategory.TargetsAccount)]
		[LocalizedDescription("FilterRulePresetPermissionsExplicitlyDenyingAccountAccess", typeof(Strings.EnumStrings))]
		PermissionsExplicitlyDenyingAccountAccess,

		/// <summary>
		/// The read, write, modify and full control presets take consecutive values 25 through 28.
		/// </summary>
		[FilterRuleCategory(FilterRuleCategory.TargetsAccount)]
		[LocalizedDescription("FilterRulePresetPermissionsAllowingAccountRead", typeof(Strings.EnumStrings))]
		PermissionsAllowingAccountRead,

		[FilterRuleCategory(FilterRuleCategory.TargetsAccount)]
		[LocalizedDescription("FilterRulePresetPermissionsAllowingAccountWrite", typeof(Strings.EnumStrings))]
		PermissionsAllowingAccountWrite,

		[FilterRuleCategory(FilterRuleCategory.TargetsAccount)]
		[LocalizedDescription("FilterRulePresetPermissionsAllowingAccountModify", typeof(Strings.EnumStrings))]
		PermissionsAllowingAccountModify,

		[FilterRuleCategory(FilterRuleCategory.TargetsAccount)]
		[LocalizedDescription("FilterRulePresetPermissionsAllowingAccountFullControl", typeof(Strings.EnumStrings))]
		PermissionsAllowingAccountFullControl,

		/// <summary>
		/// FoldersOwnedByAccount, value 29, is the last member. It is the only TargetsAccount
		/// preset whose name starts with Folders rather than Permissions.
		/// </summary>
		[FilterRuleCategory(FilterRuleCategory.TargetsAccount)]
		[LocalizedDescription("FilterRulePresetFoldersOwnedByAccount", typeof(Strings.EnumStrings))]
		FoldersOwnedByAccount
	}
}
