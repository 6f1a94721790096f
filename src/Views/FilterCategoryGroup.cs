/*
 * Groups the filter rule commands of one category under a display name, in an observable
 * collection.
 */
using System.Collections.ObjectModel;
using PermissionsReporter.Model;

namespace Views;

public sealed class FilterCategoryGroup
{
    public required FilterRuleCategory Category { get; init; }

    public required string CategoryName { get; init; }

    public required ObservableCollection<FilterRuleCommand> Items { get; init; }
}
