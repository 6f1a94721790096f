/*
 * Builds one command per filter preset, all sharing a single rule group, and sorts them into
 * category groups for a two-column layout plus a separate account-specific group. The constructor
 * resets the shared group, then wraps each preset from the catalog and buckets it by the category
 * read from the preset's attribute. It then walks the category enum so groups follow declaration
 * order. UpdateStatistics later pushes counts from the permissions store into every command.
 */
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Views;

public sealed class FilterRulesViewModel
{
    private static readonly Lazy<FilterRulesViewModel> lazyInstance = new(() => new FilterRulesViewModel());

    private readonly FilterRuleGroup ruleGroup = new();
    private ObservableCollection<FilterRuleCommand> ruleItems;
    private ObservableCollection<FilterCategoryGroup> groups;

    public FilterRulesViewModel()
    {
        GetRuleGroup().Reset();
        SetRuleItems([]);
        SetGroups([]);

        var categoriesDictionary = new Dictionary<FilterRuleCategory, ObservableCollection<FilterRuleCommand>>();

        foreach (var preset in FilterPresetCatalog.AllPresets)
        {
            // A preset with no category attribute falls back to Security, so it ends up in the
            // first column.
            var category = preset.GetAttribute<FilterRuleCategoryAttribute>()?.Category ?? FilterRuleCategory.Security;
            var viewModel = new FilterRuleCommand()
            {
                Preset = preset,
                Category = category,
                TargetGroup = GetRuleGroup()
            };
            
            GetRuleItems().Add(viewModel);
            
            // The first preset seen for a category creates its list; items inside a list keep the
            // preset catalog's order.
            if (!categoriesDictionary.TryGetValue(category, out var collection))
            {
                collection = [];
                categoriesDictionary[category] = collection;
            }
            
            collection.Add(viewModel);
        }

        // Looping over enum values instead of dictionary keys fixes group order to the enum's
        // declaration order, and categories with no presets produce no group.
        foreach (var category in Enum.GetValues<FilterRuleCategory>())
        {
            if (!categoriesDictionary.TryGetValue(category, out var items))
            {
                continue;
            }

            var group = new FilterCategoryGroup()
            {
                Category = category,
                CategoryName = category.GetEnumDescription(),
                Items = items
            };

            // Every non-empty group lands in Groups and also in exactly one place below: a column
            // list or the account slot.
            GetGroups().Add(group);
            
            switch (category)
            {
                // Inheritance and Security both go to the first column.
                case FilterRuleCategory.Inheritance:
                case FilterRuleCategory.Security:
                    FirstColumnGroups.Add(group);
                    break;
                case FilterRuleCategory.TargetsAccount:
                    // AccountSpecificGroup stays null when no preset has the TargetsAccount
                    // category.
                    AccountSpecificGroup = group;
                    break;
                default:
                    SecondColumnGroups.Add(group);
                    break;
            }
        }
    }

    /// <summary>
    /// Lazily loaded singleton instance of <see cref="FilterRulesViewModel"/>.
    /// </summary>
    public static FilterRulesViewModel Instance => lazyInstance.Value;

    /// <summary>
    /// An instance of a <see cref="FilterRuleGroup"/> that can be accessed or updated by the
    /// UI.
    /// </summary>
    public FilterRuleGroup GetRuleGroup() => ruleGroup;

    public ObservableCollection<FilterRuleCommand> GetRuleItems() => ruleItems;

    public void SetRuleItems(ObservableCollection<FilterRuleCommand> value) => ruleItems = value;

    public ObservableCollection<FilterCategoryGroup> GetGroups() => groups;

    public void SetGroups(ObservableCollection<FilterCategoryGroup> value) => groups = value;

    public ObservableCollection<FilterCategoryGroup> FirstColumnGroups { get; } = [];
    
    public ObservableCollection<FilterCategoryGroup> SecondColumnGroups { get; } = [];
    
    public FilterCategoryGroup AccountSpecificGroup { get; }

    /// <summary>
    /// Updates UI elements based on the most recently loaded statistics data.
    /// </summary>
    public void UpdateStatistics()
    {
        var stats = PermissionsStore.GetInstance();
        var hasData = stats.HasData;
        // Without loaded data this map stays empty, so every rule receives a count of 0 through
        // GetValueOrDefault.
        var dictionary = new Dictionary<FilterRulePreset, long>();
        
        if (hasData)
        {
            foreach (var stat in stats.FilterStats.GetGeneralEntries())
            {
                // If two entries report the same preset, the later one overwrites the earlier
                // count.
                dictionary[stat.GetPreset()] = stat.Count;
            }
        }

        foreach (var rule in GetRuleItems())
        {
            // No account specific rules have any related stats entries.
            var enableSelection = hasData && rule.Category != FilterRuleCategory.TargetsAccount;
            // Example: with data loaded and a Security preset counted 12, the call is
            // UpdateCount(true, 12). A TargetsAccount rule always gets false, whatever the data.
            rule.UpdateCount(enableSelection, dictionary.GetValueOrDefault(rule.Preset));
        }
    }
}
