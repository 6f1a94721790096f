/*
 * Holds one process-wide filter rule group behind a lazily created instance and moves rules
 * between it and files. Construction resets the group, then tries to load a rule file from the
 * application data folder and swallows any error; SaveQuietly writes back to that same path.
 * Loading and importing replace the held group reference outright. ResetAndCopy instead clears the
 * group and copies rules into its first child group, skipping child groups that have no rules
 * anywhere beneath them.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using PermissionsReporter.Utility;

public sealed class FilterRuleManager
{
    /// <summary>
    /// SetFilterRuleGroup replaces this reference, so a caller that kept an earlier result of
    /// GetFilterRuleGroup keeps working on the old object.
    /// </summary>
    private FilterRuleGroup _currentRules = new();

    private FilterRuleManager()
    {
        GetFilterRuleGroup().Reset();

        LanguageUtils.IgnoreErrors(
            () =>
            {
                var argFilterPath = GetArgFilterFilePath();
                if (PathCommon.GetFileExistsLong(argFilterPath))
                    LoadFromFile(argFilterPath, true);
            }
        );
    }

    /// <summary>
    /// Lazy&lt;T&gt; built from a factory alone is thread-safe by default, so the constructor and
    /// its file load run at most once.
    /// </summary>
    private static readonly Lazy<FilterRuleManager> LazyValue = new(() => new FilterRuleManager());

    public static FilterRuleManager GetInstance()
    {
        return LazyValue.Value;
    }

    public FilterRuleGroup GetFilterRuleGroup()
    {
        return _currentRules;
    }

    public void SetFilterRuleGroup(FilterRuleGroup copyFrom)
    {
        _currentRules = copyFrom;
    }

    public void CopyRulesInto(FilterRuleGroup copyFrom, FilterRuleGroup copyToRoot)
    {
        // Requires copyToRoot to already hold a first child group; copied rules land there rather
        // than in the root itself.
        var copyToFirst = copyToRoot.ChildGroups[0];

        copyToFirst.FilterLogicalOperator = copyFrom.FilterLogicalOperator;
        copyToFirst.ChildRules = copyFrom.ChildRules.DeepCopy();

        // Points each copied rule at the group it now belongs to.
        foreach (var wChildRule in copyToFirst.ChildRules)
            wChildRule.ParentGroup = copyToFirst;


        // A source child group is copied only if it or a descendant holds rules, so empty subtrees
        // are dropped.
        foreach (var copyFromChildGroup in copyFrom.ChildGroups)
            if (HasRules(copyFromChildGroup))
                copyToFirst.AddChildGroup(copyFromChildGroup.DeepCopy());
    }

    public void ResetAndCopy(FilterRuleGroup rules)
    {
        GetFilterRuleGroup().Reset();
        CopyRulesInto(rules, GetFilterRuleGroup());
    }

    public void ResetRuleGroup()
    {
        GetFilterRuleGroup().Reset();
    }

    /// <summary>
    /// Depth-first recursion that stops at the first group with a rule; a group with no rules and
    /// no children gives false.
    /// </summary>
    private static bool HasRules(FilterRuleGroup frg)
    {
        if (frg.ChildRules.Count > 0)
            return true;

        foreach (var filterRuleGroup in frg.ChildGroups)
            if (HasRules(filterRuleGroup))
                return true;

        return false;
    }

    public static void ImportRuleStringIfValid(string filterFilesPath)
    {
        if (string.IsNullOrEmpty(filterFilesPath))
            return;

        // Strings without the resource-defined prefix are ignored silently.
        if (!filterFilesPath.StartsWith(ResourceStringLoader.GetString(401136557)))
            return;

        PermissionFilterRules.AddNameMatchRules(GetInstance().GetFilterRuleGroup(), filterFilesPath);
    }

    public static void ImportRuleString(string filterFilesPath)
    {
        if (string.IsNullOrEmpty(filterFilesPath))
            return;
        // Unlike ImportRuleStringIfValid, there is no prefix check, and value-match rules are
        // added instead of name-match rules.
        PermissionFilterRules.AddValueMatchRules(GetInstance().GetFilterRuleGroup(), filterFilesPath);
    }

    public void SaveQuietly()
    {
        LanguageUtils.IgnoreErrors(SaveToArgFilterFile);
    }

    private static string GetArgFilterFilePath()
    {
        return Path.Combine(PathCommon.GetAppDataFolderPath(true), ResourceStringLoader.GetString(401136534));
    }

    public void ExportRules()
    {
        FilterRuleFileService.ExportFilterRules(GetFilterRuleGroup());
    }

    public void ImportRules()
    {
        var tempRuleGroup = FilterRuleFileService.ImportFilterRules();
        if (tempRuleGroup == null)
            return;
        SetFilterRuleGroup(tempRuleGroup);
    }

    public bool LoadFromFile(string fileName, bool isArgFile)
    {
        // A null result returns false and leaves the current group untouched.
        var tempRuleGroup = FilterRuleFileService.Load(fileName);
        if (tempRuleGroup == null)
            return false;
        SetFilterRuleGroup(tempRuleGroup);

        // The startup argument file is kept out of the ProductEdition call.
        if (!isArgFile)
            ProductEdition.GetInstance().Add(fileName);

        return true;
    }

    private void SaveToArgFilterFile()
    {
        FilterRuleFileService.Save(GetArgFilterFilePath(), GetFilterRuleGroup());
    }
}
