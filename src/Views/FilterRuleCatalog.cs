/*
 * Builds a list of preset filter rules and groups the same presets by category for display.
 * Instance returns one lazily built catalog. The public constructor can still create further
 * catalogs, each with its own rule group and preset objects. Each preset is created from a value
 * of PresetFilterMapper.bcl and linked to the catalog's shared rule group. The flat list and the
 * category groups therefore hold the same objects, so a change made through one is seen through
 * the other.
 */
using System.Collections.ObjectModel;

using Microsoft.Extensions.DependencyInjection;

using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;

namespace Views;

/// <summary>
/// Provides default filter rules and presets.
/// </summary>
public sealed class FilterRuleCatalog
{
    private readonly PermissionsReporter.Model.FilterRuleGroup ruleGroup;
    private ObservableCollection<cy> ruleItems;
    /// <summary>
    /// Lazy's default mode builds the shared catalog once, even when several threads read Instance
    /// first at the same time.
    /// </summary>
    private static readonly Lazy<FilterRuleCatalog> lazyInstance = new(() => new());

    private ObservableCollection<dje_z9BACD4N9Q6HJQP5A2P3ZFY8Y9ZE7GQ9AC2Q8ATE4BM6QG6Q_ejd> groups;

    public FilterRuleCatalog()
    {
        ruleGroup = new();
        GetRuleGroup().Reset();

        // The list must exist before the loop below, which adds each preset through GetRuleItems.
        SetRuleItems(new());

        Groups = new();

        // Map presets to their categories
        Dictionary<PermissionsReporter.Model.FilterRuleCategory, ObservableCollection<cy>> categoryToTemplates = new();

        // Populate the list of filter rule presets
        foreach (var enumVal in PresetFilterMapper.bcl)
        {
            cy p = new();
            p.ale(enumVal);
            p.fsv = GetRuleGroup();
            cy presetTemplate = p;
            GetRuleItems().Add(presetTemplate);

            // Track which category this preset belongs to
            var filterRuleAttr = PermissionsReporter.Core.Utility.EnumHelper.GetAttribute<PermissionsReporter.Model.FilterRuleCategoryAttribute>(enumVal);
            // A preset whose enum value lacks a FilterRuleCategory attribute falls into the
            // Security category.
            var category = filterRuleAttr?.Category ?? PermissionsReporter.Model.FilterRuleCategory.Security;

            if (!categoryToTemplates.TryGetValue(category, out var templates))
            {
                templates = new();
                categoryToTemplates[category] = templates;
            }
          
            templates.Add(presetTemplate);
        }

        // Create category groups in enum order
        foreach (var category in Enum.GetValues<PermissionsReporter.Model.FilterRuleCategory>())
        {
            if (categoryToTemplates.TryGetValue(category, out var templates))
            {
                // Each group's Items is the dictionary's collection itself, holding presets in the
                // order bcl yielded them.
                Groups.Add(new()
                {
                    CategoryName = category.GetEnumDescription(),
                    Items = templates
                });
            }
        }
    }

    public static FilterRuleCatalog Instance
    {
        get
        {
            return lazyInstance.Value;
        }
    }
    
    public PermissionsReporter.Model.FilterRuleGroup GetRuleGroup()
    {
        return ruleGroup;
    }

    public ObservableCollection<cy> GetRuleItems()
    {
        return ruleItems;
    }

    public void SetRuleItems(ObservableCollection<cy> e)
    {
        ruleItems = e;
    }
    
    /// <summary>
    /// Groups filter rule presets by category.
    /// </summary>
    public ObservableCollection<dje_z9BACD4N9Q6HJQP5A2P3ZFY8Y9ZE7GQ9AC2Q8ATE4BM6QG6Q_ejd> Groups
    {
        get
        {
            return groups;
        }
        set
        {
            groups = value;
        }
    }
}
