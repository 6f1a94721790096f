/*
 * Five int-backed groups, Security (0) through TargetsAccount (4), each with a localized label.
 * FilterRulePreset members name one of them through a FilterRuleCategory attribute.
 */
using PermissionsReporter.Core.Utility;
namespace PermissionsReporter.Model
{
	public enum FilterRuleCategory : int
	{
		[LocalizedDescription("FilterRuleCategorySecurity", typeof(Strings.EnumStrings))]
		Security,
		[LocalizedDescription("FilterRuleCategoryInheritance", typeof(Strings.EnumStrings))]
		Inheritance,
		[LocalizedDescription("FilterRuleCategoryAccountIdentity", typeof(Strings.EnumStrings))]
		AccountIdentity,
		[LocalizedDescription("FilterRuleCategorySidHygiene", typeof(Strings.EnumStrings))]
		SidHygiene,
		[LocalizedDescription("FilterRuleCategoryTargetsAccount", typeof(Strings.EnumStrings))]
		TargetsAccount
	}
}
