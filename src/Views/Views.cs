/*
 * Provides view models, a window and a filter-rule wrapper for the permissions report. AccessEntry
 * ties one account's permission entry to its FolderNode, forwarding folder facts such as path,
 * owner and depth. It stores selection as a switch on the base item and identifies entries by base
 * identity plus folder. AdQueryStatsViewModel shows a telemetry summary that can be copied. The
 * filter editor edits the shared rule group held by FilterRuleManager. It checks for data, a
 * running scan and rule completeness, in that order, before sending a tagged message through
 * WeakReferenceMessenger. It hides itself instead of closing.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter.Core.ActiveDirectory;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Model;

namespace Views
{
    public abstract class AccessEntry : PermissionsReporter.Model.PermissionsItem, INotifyPropertyChanged
    {
        /// <summary>
        /// Only the constructors and derived types set this. The forwarding properties below
        /// dereference it without a null check, so every entry needs a folder.
        /// </summary>
        private FolderNode parent;

        protected AccessEntry(FolderNode folder)
        {
            Parent = folder;
        }

        protected AccessEntry(FolderNode folder, PermissionsReporter.Core.Model.SecurityPrincipalDetails principal)
            : base(principal)
        {
            Parent = folder;
        }

        protected AccessEntry(FolderNode folder, PermissionsReporter.Core.Model.SecurityPrincipalDetails principal, PermissionsReporter.Model.PermissionsItem source)
            : base(principal, source)
        {
            Parent = folder;
        }

        public abstract bool HasGroupMembers { get; }

        public FolderNode Parent
        {
            get
            {
                return parent;
            }

            protected set
            {
                parent = value;
            }
        }

        public bool Selected
        {
            get
            {
                return HasSwitch(PermissionsReporter.Model.PermissionsItem.Switches.Selected);
            }

            set
            {
                // Change notification is raised only when the stored switch actually flips, so
                // setting the same value again is silent.
                bool wasSelected = HasSwitch(PermissionsReporter.Model.PermissionsItem.Switches.Selected);
                if (wasSelected != value)
                {
                    SetSwitch(PermissionsReporter.Model.PermissionsItem.Switches.Selected, value);
                    RaisePropertyChanged("Selected");
                }
            }
        }

        public FolderNode.NodeState State
        {
            get
            {
                // State, FullPath, Owner, Modified, Depth and the folder flags are all read live
                // from Parent, so they follow the folder's current values.
                return Parent.State;
            }
        }

        public string ScanStateString
        {
            get
            {
                return PermissionsReporter.Core.Utility.EnumHelper.GetEnumDescription(State);
            }
        }

        public string FullPath
        {
            get
            {
                return Parent.FullPath;
            }
        }

        public string Owner
        {
            get
            {
                return Parent.Owner;
            }
        }

        public string OwnerSid
        {
            get
            {
                var ownerPrincipal = Parent.OwnerPrincipal;
                // Returns null when the folder has no owner principal, instead of throwing.
                if (ownerPrincipal == null)
                {
                    return null;
                }

                return ownerPrincipal.SidString;
            }
        }

        public DateTime? Modified
        {
            get
            {
                return Parent.Modified;
            }
        }

        public int Depth
        {
            get
            {
                return Parent.Depth;
            }
        }

        public bool FolderInherits
        {
            get
            {
                return Parent.IsInherited;
            }
        }

        public int FolderExplicitPermissionsCount
        {
            get
            {
                return Parent.ExplicitPermissionsCount;
            }
        }

        public bool IsGroup
        {
            get
            {
                return GetPrincipal().IsGroup;
            }
        }

        public bool HasParentGroupName
        {
            get
            {
                return !string.IsNullOrEmpty(ParentGroupName);
            }
        }

        public static bool ColorsDisabled
        {
            get
            {
                // This is a static global setting read on every get, so changing it does not raise
                // PropertyChanged on existing entries.
                return !PermissionsReporter.Core.Settings.GlobalSettings.Instance.ApplyPermissionsColors;
            }
        }

        public string InheritanceDescription
        {
            get
            {
                if (!IsInherited)
                {
                    return PermissionsReporter.Strings.CommonStrings.NonInherited;
                }

                return PermissionsReporter.Strings.CommonStrings.Inherited;
            }
        }

        public int GroupMemberCount
        {
            get
            {
                // Returns 0 when the principal reports no group members; otherwise it counts
                // GroupMembers, which can include nested members.
                if (!GetPrincipal().HasGroupMembers)
                {
                    return 0;
                }

                return GetPrincipal().GroupMembers.Count;
            }
        }

        public SolidColorBrush DescriptionBackGroundColor
        {
            get
            {
                // The background is derived from the entry's rights and apply scope, and the
                // foreground below is picked from that background's colour.
                return PermissionMapper.GetScopedRightsBrush(GetRights(), GetApplyScope());
            }
        }

        public SolidColorBrush DescriptionForeGroundColor
        {
            get
            {
                return PermissionMapper.GetBrushForColor(DescriptionBackGroundColor.Color);
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public override bool Equals(object? obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }

            AccessEntry other = obj as AccessEntry;
            // Any AccessEntry can match, whatever its derived type, as long as IsSameItem holds.
            return other != null && IsSameItem(other);
        }

        /// <summary>
        /// Identifies the entry by its folder and account, so another instance of the same entry
        /// (e.g. one sent from a grid) finds its node among the tree's siblings.
        /// </summary>
        public (FolderNode Folder, PermissionsReporter.Core.Model.SecurityPrincipalDetails Principal) GetKey()
        {
            return (Parent, GetPrincipal());
        }

        protected bool IsSameItem(AccessEntry other)
        {
            // Two entries for the same account on different folders are not equal, because the
            // parent folder must match as well.
            return IsSameAs(other) && Equals(Parent, other.Parent);
        }

        public override int GetHashCode()
        {
            int hashCode = base.GetHashCode();
            FolderNode value = Parent;
            // Parent is folded into the base hash, in the same way that IsSameItem adds the Parent
            // check to IsSameAs.
            return HashCode.Combine(hashCode, value);
        }

        public string BuildDescription(bool includeGroupMembers)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // The four header lines are always written; group members are appended only when
            // requested and when this entry is a PermissionsNode that has members.
            stringBuilder.AppendLine($"Type: {AllowDenyString}  Account: {AccountName}");
            stringBuilder.AppendLine($"      {PermissionsReporter.Strings.NodeViewStrings.PermissionLabel} {BasicPermissionDescription}");
            stringBuilder.AppendLine($"      {PermissionsReporter.Strings.NodeViewStrings.ScopeLabel} {ScopeString}");
            stringBuilder.AppendLine($"      {PermissionsReporter.Strings.CommonStrings.InheritanceLabel} {InheritanceDescription}");
            if (includeGroupMembers)
            {
                PermissionsNode permissionsNode = this as PermissionsNode;
                if (permissionsNode != null && permissionsNode.HasGroupMembers)
                {
                    stringBuilder.AppendLine("      " + string.Format(CultureInfo.CurrentCulture, PermissionsReporter.Strings.NodeViewStrings.GroupMembersHeaderFormat, permissionsNode.GroupMemberCount));
                    foreach (PermissionsReporter.Core.Model.SecurityPrincipalDetails securityPrincipalDetails in permissionsNode.GetPrincipal().GroupMembers)
                    {
                        // For example, a group with two members, one of them nested, adds a header
                        // line and then two "- name (type)" lines, with the nested one carrying
                        // the indicator.
                        string text = (securityPrincipalDetails.IsNestedMember ? (" " + PermissionsReporter.Strings.NodeViewStrings.NestedIndicator) : string.Empty);
                        stringBuilder.AppendLine($"        - {securityPrincipalDetails.AccountName}{text} ({securityPrincipalDetails.TypeString})");
                    }
                }
            }

            return stringBuilder.ToString();
        }

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // The handler is copied to a local before the null check, so an unsubscribe between
            // the check and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler? propertyChangedEventHandler = PropertyChanged;
            if (propertyChangedEventHandler == null)
            {
                return;
            }

            propertyChangedEventHandler(this, PropertyChangedArgsCache.GetPropertyChangedArgs(propertyName));
        }
    }

    public sealed class AdQueryStatsViewModel : PermissionsReporter.ViewModel.ViewModelBase
    {
        private readonly ICommand refreshCommand;
        private readonly ICommand copyToClipboardCommand;
        private string summary = string.Empty;

        public AdQueryStatsViewModel()
        {
            refreshCommand = new RelayCommand(Refresh);
            copyToClipboardCommand = new RelayCommand(CopyToClipboard);
            // The commands are created first, then Summary is filled in so the view opens already
            // populated.
            Refresh();
        }

        public string WindowTitle
        {
            get
            {
                return GlobalStrings.ApplicationName + " - AD Query Stats";
            }
        }

        public string Summary
        {
            get
            {
                return summary;
            }

            private set
            {
                SetProperty(ref summary, value, "Summary");
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                return refreshCommand;
            }
        }

        public ICommand CopyToClipboardCommand
        {
            get
            {
                return copyToClipboardCommand;
            }
        }

        private void Refresh()
        {
            // Each refresh replaces the summary with one built from the telemetry and the
            // scanner's current elapsed time.
            Summary = AdQueryTelemetry.BuildSummaryString(ProjectScanner.GetInstance().ElapsedTime);
        }

        private void CopyToClipboard()
        {
            // Clipboard failures are passed to ExecActionAndReportExceptions instead of
            // propagating out of the command.
            ExecActionAndReportExceptions(CopySummaryToClipboard);
        }

        private void CopySummaryToClipboard()
        {
            Clipboard.SetText(Summary);
        }
    }

    public sealed class BoolFilterRuleViewModel : FilterRuleViewModel2
    {
        public BoolFilterRuleViewModel(FilterRule rule)
            : base(rule)
        {
        }

        public bool FilterBool
        {
            get
            {
                // The stored value is cast directly, so it must be a bool or null. Null reads as
                // true, so an unset rule shows as checked.
                bool? storedValue = (bool?)filterRule.FilterValue.Value;
                if (storedValue == null)
                {
                    return true;
                }

                return storedValue != null && storedValue.GetValueOrDefault();
            }

            set
            {
                filterRule.FilterValue.Value = value;
                base.OnPropertyChanged("FilterBool");
            }
        }

        public bool FilterBoolNegative
        {
            get
            {
                return !FilterBool;
            }

            set
            {
                // This is the inverse view of the same stored value; for example, setting it to
                // true stores false.
                FilterBool = !value;
            }
        }
    }

    [Guid("24928D8D-65CE-4234-8701-8A17F9467640")]
    public sealed partial class FilterEditorWindow : ChromeWindow
    {
        public FilterEditorWindow(MainViewModel viewModel)
        {
            InitializeComponent();
            RegisterEscapeToClose();
            base.DataContext = viewModel;
            // The panel binds to the shared rule group from FilterRuleManager, so edits in the
            // panel change that group directly.
            filterPanel.DataContext = FilterRuleManager.GetInstance().GetFilterRuleGroup();
        }

        private MainViewModel GetViewModel()
        {
            return (MainViewModel)base.DataContext;
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in order: report data exists, no scan is running, a scan rule is
            // present, and every rule has values. The first one that fails shows an error and
            // stops.
            if (!PermissionsStore.GetInstance().HasData)
            {
                DialogService.ShowError(PermissionsReporter.Strings.ValidationStrings.NoReportDataToFilter, this);
                return;
            }

            if (ProjectScanner.GetInstance().IsRunning)
            {
                DialogService.ShowError(PermissionsReporter.Strings.ValidationStrings.CannotFilterWhileScanning, this);
                return;
            }

            if (!FilterRuleGroup.IsScanFilterRulePresent(FilterRuleManager.GetInstance().GetFilterRuleGroup()))
            {
                // With no scan rule but a filter already applied, the clear-filters tag is sent
                // instead of an error.
                if (PermissionsStore.GetInstance().HasActiveFilter())
                {
                    IMessengerExtensions.Send<TaggedValue>(WeakReferenceMessenger.Default, new TaggedValue(this, ResourceStringLoader.GetString(401197893)));
                    return;
                }

                DialogService.ShowError(PermissionsReporter.Strings.ValidationStrings.FilterConfigInvalid, this);
                return;
            }

            if (FilterRuleManager.GetInstance().GetFilterRuleGroup().HasUnconfiguredRules())
            {
                DialogService.ShowError(PermissionsReporter.Strings.ValidationStrings.FilterRuleValuesMissing, this);
                return;
            }

            // The apply message is sent only after every check passes; the window does not filter
            // anything itself.
            IMessengerExtensions.Send<TaggedValue>(WeakReferenceMessenger.Default, new TaggedValue(this, ResourceStringLoader.GetString(401197887)));
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FilterRuleManager.GetInstance().ExportRules();
            }
            catch (Exception ex)
            {
                // Errors are shown over this window, which stays open.
                DialogService.ShowError(ex.Message, this);
            }
        }

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FilterRuleManager.GetInstance().ImportRules();
            }
            catch (Exception ex)
            {
                DialogService.ShowError(ex.Message, this);
            }

            // The panel is reloaded even when the import failed, so it shows whatever rules the
            // manager now holds.
            RefreshFilterPanel();
        }

        public void RefreshFilterPanel()
        {
            filterPanel.ReloadOwners();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing is cancelled and the window is only hidden, so the same instance can be
            // shown again. Depending on a setting, any applied filters are cleared, and then focus
            // returns to the owner.
            e.Cancel = true;
            base.Visibility = Visibility.Hidden;
            if (AppSettings.ClearPostScanFilterWhenEditorCloses)
            {
                GetViewModel().ClearAppliedFiltersCommand.Execute(null);
            }

            Window? owner = base.Owner;
            if (owner == null)
            {
                return;
            }

            owner.Activate();
        }

        private void DropDownContent_Click(object sender, RoutedEventArgs e)
        {
            filterDropDown.IsOpen = false;
        }

        private void FilterDropDown_DropDownOpening(object sender, RoutedEventArgs e)
        {
            // Statistics are recomputed each time the drop-down opens, so they reflect the current
            // rules.
            FilterRulesViewModel.Instance.UpdateStatistics();
        }

        private void SavedFiltersListBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Picking a saved filter closes the split button. On a successful load the panel is
            // refreshed. On failure the path is passed to ProductEdition.Remove and an error is
            // shown.
            applySplitButton.IsOpen = false;
            string path = savedFiltersListBox.SelectedValue as string;
            if (!string.IsNullOrEmpty(path))
            {
                if (FilterRuleManager.GetInstance().LoadFromFile(path, false))
                {
                    RefreshFilterPanel();
                    return;
                }

                ProductEdition.GetInstance().Remove(path);
                DialogService.ShowError(PermissionsReporter.Strings.ValidationStrings.FilterFileLoadFailed, this);
            }
        }
    }
}
