/*
 * Saves filter rule groups to XML files and loads them back using DataContractSerializer, either
 * through file dialogs or by path. Export and import pass the chosen path to
 * ProductEdition.GetInstance().Add, but only after a save, or after a load that produced a group.
 * Load converts account-type values stored as SidType into PrincipalType throughout the nested
 * groups.
 */
using System.Runtime.Serialization;
using System.Xml;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Model;

public static class FilterRuleFileService
{
    public static void ExportFilterRules(FilterRuleGroup filterRuleGroup)
    {
        Microsoft.Win32.SaveFileDialog saveFileDialog = new()
        {
            FileName = "FilterCriteria",
            Filter = GlobalStrings.XmlFileFilter,
        };
        // ShowDialog returns a nullable bool; only an explicit true with a nonempty file name
        // proceeds, so cancelling writes nothing.
        if (saveFileDialog.ShowDialog() == true && !string.IsNullOrEmpty(saveFileDialog.FileName))
        {
            Save(saveFileDialog.FileName, filterRuleGroup);
            ProductEdition.GetInstance().Add(saveFileDialog.FileName);
        }
    }

    public static FilterRuleGroup? ImportFilterRules()
    {
        Microsoft.Win32.OpenFileDialog openFileDialog = new()
        {
            Filter = GlobalStrings.XmlFileFilter
        };
        // The result is null both when the dialog is cancelled and when Load finds no file or no
        // group.
        if (openFileDialog.ShowDialog() != true || string.IsNullOrEmpty(openFileDialog.FileName))
            return null;

        FilterRuleGroup? filterRuleGroup = Load(openFileDialog.FileName);
        if (filterRuleGroup != null)
            ProductEdition.GetInstance().Add(openFileDialog.FileName);

        return filterRuleGroup;
    }

    public static void Save(string filePath, FilterRuleGroup filterRuleGroup)
    {
        XmlWriterSettings xmlWriterSettings = new() { Indent = true };
        using XmlWriter xmlWriter = XmlWriter.Create(filePath, xmlWriterSettings);
        // PreserveObjectReferences writes reference ids, so an object reached twice in the graph
        // is stored once; MaxItemsInObjectGraph removes the item limit for large rule trees.
        DataContractSerializerSettings dataContractSerializerSettings = new()
        { MaxItemsInObjectGraph = int.MaxValue, PreserveObjectReferences = true };
        DataContractSerializer serializer = new(typeof(FilterRuleGroup), dataContractSerializerSettings);
        serializer.WriteObject(xmlWriter, filterRuleGroup);
        xmlWriter.Flush();
    }

    public static FilterRuleGroup? Load(string filePath)
    {
        // A missing file gives null instead of an exception; XML the reader or serializer cannot
        // handle still throws.
        if (!PermissionsReporter.Core.FileSystem.PathCommon.GetFileExistsLong(filePath)) return null;

        using XmlReader xmlReader = XmlReader.Create(filePath);
        DataContractSerializer serializer = new(typeof(FilterRuleGroup));

        if (serializer.ReadObject(xmlReader) is not FilterRuleGroup filterRuleGroup) return null;

        ReparseFilterRuleGroup(filterRuleGroup);
        return filterRuleGroup;
    }

    /// <summary>
    /// Depth-first walk that converts each group's own child rules, then handles each child group
    /// the same way. For example, an AccountType rule holding SidType.Group becomes
    /// PrincipalType.Group, and any SidType other than User, Group or WellKnownGroup becomes
    /// PrincipalType.Unknown. Values of other types, and rules with other criteria, are left alone.
    /// </summary>
    private static void ReparseFilterRuleGroup(FilterRuleGroup filterRuleGroup)
    {
        foreach (FilterRule filterRule in filterRuleGroup.ChildRules)
            if (filterRule.FilterCriteria is FilterCriteria.AccountType or FilterCriteria.AccountTypeInGroup)
                if (filterRule.FilterValue.Value is PermissionsReporter.Core.Model.SecurityPrincipalInfo.SidType sidType)
                    filterRule.FilterValue.Value = sidType switch
                    {
                        PermissionsReporter.Core.Model.SecurityPrincipalInfo.SidType.User => PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.User,
                        PermissionsReporter.Core.Model.SecurityPrincipalInfo.SidType.Group => PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.Group,
                        PermissionsReporter.Core.Model.SecurityPrincipalInfo.SidType.WellKnownGroup => PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.WellKnownGroup,
                        _ => PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.Unknown
                    };

        // Recursive through children
        foreach (FilterRuleGroup childFilterRuleGroup in filterRuleGroup.ChildGroups)
            ReparseFilterRuleGroup(childFilterRuleGroup);
    }
}
