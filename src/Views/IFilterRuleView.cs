namespace Views;

/// <summary>
/// Marks a control that edits the value of one filter rule; FilterRule builds the one that fits
/// its criteria (FilterRule.FilterCriteriaView).
/// </summary>
public interface IFilterRuleView
{
}
