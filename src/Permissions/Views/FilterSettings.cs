/*
 * Holds the process-wide filter state as a lazily created singleton. It keeps two groups: a root
 * rule group that is edited and applied, and a template group that ApplyTemplate merges into the
 * root once and then clears. Rule groups are written to and read from XML with
 * DataContractSerializer. The file is either one the user picks in a file dialog, or a last-used
 * file in the roaming app data folder that is loaded at construction and written by
 * TrySaveDefaultFilters. Callers that add groups rely on the root keeping a first child group.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Xml;
using System.Runtime.Serialization;
using Microsoft.Win32;

using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Model;

using GlobalStrings = PermissionsReporter.CoreStd.Utility.GlobalStrings;


namespace Permissions.Views
{
    public sealed class FilterSettings
    {
        /// <summary>
        /// Backing field for singleInstance. It stays null until the first read, and setting it to
        /// null makes the next read build a fresh instance that reloads the default file.
        /// </summary>
        private static FilterSettings instance;

        /// <summary>
        /// After the constructor both groups hold one empty child group. The root's first child is
        /// where AddSidFilterGroup, AddAccountNameFilterGroup and ApplyTemplate put their content.
        /// </summary>
        private FilterRuleGroup rootRuleGroup = new FilterRuleGroup();
        private FilterRuleGroup copiedRuleGroup = new FilterRuleGroup();

        // load default filter
        private FilterSettings() {
            // create default empty group
            ClearRuleGroup(rootRuleGroup);
            ClearRuleGroup(copiedRuleGroup);

            // Runs after the clears, so if the default file is missing or cannot be read the empty
            // groups stay. A successful load replaces the root but never the template.
            LanguageUtils.IgnoreErrors(this.LoadDefaultFilter);
        }


        public void ResetRoot()
        {
            ClearRuleGroup(rootRuleGroup);
        }

        public FilterRuleGroup GetRootGroup()
        {
            return this.rootRuleGroup;
        }

        /// <summary>
        /// Replaces the root as given, with no normalising. If the new group has no child groups,
        /// the First() and [0] lookups in the add and apply methods throw.
        /// </summary>
        public void SetRootGroup(FilterRuleGroup newRuleGroup)
        {
            this.rootRuleGroup = newRuleGroup;
        }

        public FilterRuleGroup copiedRootRuleGroup
        {
            get { return this.copiedRuleGroup; }
            set { this.copiedRuleGroup = value; }
        }

        public static FilterSettings singleInstance
        {
            get {
                 // Instance is created when singleInstance is first accessed
                if (instance == null)
                    instance = new FilterSettings();

                return instance;
            }
            set
            {
                instance = value;
            }
        }

        /// <summary>
        /// Rebuilds the root from the template in one of three ways, always under the root's first
        /// child group, which ClearRuleGroup has just emptied.
        /// </summary>
        public void ApplyTemplate()
        {
            ClearRuleGroup(rootRuleGroup);
            if (copiedRuleGroup.ChildGroups.Count > 0 && copiedRuleGroup.ChildRules.Count == 0)
            {
                // Only the last child group of the template is copied, and any earlier ones are
                // dropped. For example, a template fresh from ClearRuleGroup has one empty child
                // group and no rules, so it lands here and adds one empty group.
                rootRuleGroup.ChildGroups[0].AddChildGroup(copiedRuleGroup.ChildGroups.Last().DeepCopy());
            }
            else if (copiedRuleGroup.ChildGroups.Any(f => f.ChildRules.Count > 0) && copiedRuleGroup.ChildRules.Count > 0)
            {
                // add copy as child of rootRuleGroup
                rootRuleGroup.ChildGroups[0].AddChildGroup(copiedRuleGroup.ChildGroups.Last().DeepCopy());
                // Direct rules replace the rules of the root's first group, so they end up one
                // level above the copied child group.
                rootRuleGroup.ChildGroups[0].ChildRules = copiedRuleGroup.ChildRules.DeepCopy();
            }
            else
            {
                // Reached when neither case above holds, for example a template with direct rules
                // but only empty child groups. Only the operator and the direct rules carry over;
                // the child groups are ignored.
                rootRuleGroup.ChildGroups[0].FilterLogicalOperator = copiedRuleGroup.FilterLogicalOperator;
                rootRuleGroup.ChildGroups[0].ChildRules = copiedRuleGroup.ChildRules.DeepCopy();
            }
            // Makes the template single-use. A second call without a new template takes the first
            // branch and adds an empty group.
            ClearRuleGroup(copiedRuleGroup);
        }

        public static void AddSidFilterGroup(PermissionsTreeNode acl)
        {
            var ruleGroup = new FilterRuleGroup { FilterLogicalOperator = FilterLogicalOperator.Or };

            ruleGroup.AddRule(new FilterRule(FilterDataType.Text, FilterOperator.Equals, new FilterValue(acl.SidString), FilterCriteria.Sid));
            // Both rules hold the same SID, matched against the current SID and the SID history,
            // under an Or operator.
            ruleGroup.AddRule(new FilterRule(FilterDataType.Text, FilterOperator.Equals, new FilterValue(acl.SidString), FilterCriteria.SidHistory)); 

            // Appended beside any earlier groups, so repeated calls for the same node add
            // duplicate groups.
            singleInstance.GetRootGroup().ChildGroups.First().AddChildGroup(ruleGroup);
        }

        public static void AddAccountNameFilterGroup(PermissionsTreeNode acl)
        {
            var ruleGroup = new FilterRuleGroup { FilterLogicalOperator = FilterLogicalOperator.Or };

            ruleGroup.AddRule(new FilterRule(FilterDataType.Text, FilterOperator.Equals, new FilterValue(acl.AccountName), FilterCriteria.AccountName));
            // Under Or, the value matches if it equals either the account name or the display
            // name.
            ruleGroup.AddRule(new FilterRule(FilterDataType.Text, FilterOperator.Equals, new FilterValue(acl.AccountName), FilterCriteria.DisplayName));

            singleInstance.GetRootGroup().ChildGroups.First().AddChildGroup(ruleGroup);
        }

        /// <summary>
        /// Afterwards ChildGroups.Count is exactly 1, which the index-0 and First() lookups depend
        /// on. The group's logical operator is left unchanged.
        /// </summary>
        private static void ClearRuleGroup(FilterRuleGroup ruleGroup)
        {
            ruleGroup.ChildGroups.Clear();
            ruleGroup.ChildRules.Clear();
            ruleGroup.ChildGroups.Add(new FilterRuleGroup());
        }

        public void TrySaveDefaultFilters()
        {
            // Any error while writing the last-used file is swallowed and never reaches the
            // caller.
            LanguageUtils.IgnoreErrors(this.SaveCurrentFilterToDefault);
        }

        private static string GetDefaultFilterPath()
        {
            // Uses the roaming app data folder, so the last-used filter follows the user profile.
            return Path.Combine(PathCommon.GetAppDataFolderPath(isRoaming: true), PermissionsReporter.Core.Utility.GlobalStrings.LastUsedFilterXml);
        }

        public void ExportFilters()
        {
            var dlgSave = new SaveFileDialog();
            dlgSave.FileName = GlobalStrings.PermissionFilterXml;
            dlgSave.Filter = GlobalStrings.XmlFileFilter;

            // ShowDialog returns a nullable bool. Only an explicit true goes on; cancelling or
            // closing the dialog does nothing.
            if (dlgSave.ShowDialog() == true)
            {
                if (!String.IsNullOrEmpty(dlgSave.FileName))
                {
                    this.SaveFilter(dlgSave.FileName, isDefault: false);
                }
            }
        }

        public void ImportFilters()
        {
            var dlgOpen = new OpenFileDialog();
            dlgOpen.Filter = GlobalStrings.XmlFileFilter;

            if (dlgOpen.ShowDialog() == true)
            {
                if (!String.IsNullOrEmpty(dlgOpen.FileName))
                {
                    this.LoadFilter(dlgOpen.FileName, isDefault: false);
                }
            }
        }

        public void SaveFilter(string filePath, bool isDefault=false)
        {
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true,
            };

            // XmlWriter.Create overwrites any existing file at this path.
            using (XmlWriter w = XmlWriter.Create(filePath, settings))
            {
                // PreserveObjectReferences writes a shared object once and refers to it by id.
                // MaxItemsInObjectGraph lifts the serializer's item limit for large rule trees.
                DataContractSerializerSettings dataSettings = new DataContractSerializerSettings
                {
                    MaxItemsInObjectGraph = int.MaxValue,
                    PreserveObjectReferences = true
                };
                DataContractSerializer dc = new DataContractSerializer(this.rootRuleGroup.GetType(), dataSettings);
                dc.WriteObject(w, this.rootRuleGroup);
                w.Flush();

                // do not add the default filter to the recent filters
                if (isDefault == false)
                {
                    // Reached only after the write and flush succeed; an exception earlier skips
                    // it.
                    FilterHistory.GetInstance().AddRecentFilter(filePath);
                }
            }
        }


        /// <summary>
        /// Returns false for a missing file or a null result. Malformed XML or a wrong root type
        /// throws from ReadObject instead. In every failure case the root stays unchanged.
        /// </summary>
        public bool LoadFilter(string filePath, bool isDefault = false)
        {
            // do nothing if file does not exist
            if (PathCommon.GetFileExistsLong(filePath) == false)
                return false;

            using (XmlReader w = XmlReader.Create(filePath))
            {
                // Constructs a new serializer that serializes objects that have the specified generic type.
                DataContractSerializer dc = new DataContractSerializer(this.rootRuleGroup.GetType());

                // Reads and deserializes the Xml into an object that has the generic type for this serializer.
                Object filterCollection = dc.ReadObject(w);

                // Return false if Xml file failed to parse
                if (filterCollection == null)
                    return false;

                this.SetRootGroup((FilterRuleGroup)filterCollection);

                if (isDefault == false)
                {
                    FilterHistory.GetInstance().AddRecentFilter(filePath);
                }
                return true;
            }
        }

        private void LoadDefaultFilter()
        {
            var filePath = GetDefaultFilterPath();
            if (PathCommon.GetFileExistsLong(filePath))
            {
                this.LoadFilter(filePath, isDefault:true);
            }

        }

        private void SaveCurrentFilterToDefault()
        {
            // Passing isDefault as true keeps the internal last-used file out of the
            // recent-filters history.
            this.SaveFilter(GetDefaultFilterPath(), isDefault:true);
        }
    }
}
