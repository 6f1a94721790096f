/*
 * Marks a field with a FilterRuleCategory, exposed read-only through Category.
 */
namespace PermissionsReporter.Model;

[AttributeUsage(AttributeTargets.Field)]
public class FilterRuleCategoryAttribute : Attribute
{
	public FilterRuleCategoryAttribute(FilterRuleCategory category) => Category = category;

	public FilterRuleCategory Category { get; }
}
