/*
 * Models the data behind a permissions report: per-SID exposure toggles with a rights threshold,
 * per-owner file-type statistics, and per-access-rule permission entries. OwnerData grows through
 * TrackFileType calls and derives totals, the dominant type and a text report on each read, with
 * the metric and child count taken from Project.Instance settings. PermissionsItem keeps rights,
 * scope and principal in fields, packs inheritance, allow/deny and UI state into a single byte of
 * flags, and asks PermissionMapper for its labels, risk text and permission breakdowns. Both the
 * toggle and the item compare by value rather than by reference.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using CommunityToolkit.Mvvm.ComponentModel;
using LinkDotNet.StringBuilder;
using PermissionsReporter.Core.ActiveDirectory;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Strings;

namespace PermissionsReporter.Model
{
    /// <summary>
    /// Bindable row pairing a SID string with a description, an on/off state and a rights
    /// threshold. Only Checked and Threshold can change after construction, and each raises
    /// PropertyChanged.
    /// </summary>
    public sealed class OverExposedSidToggle : ObservableObject
    {
        /// <summary>
        /// Backing fields are written directly in the constructor, so building an instance raises
        /// no change notifications.
        /// </summary>
        private bool _checked;
        private FileSystemRights _threshold;
        private readonly string _sidString;
        private readonly string _description;

        /// <summary>
        /// Parameterless form gives empty SID and description, checked, with a Write threshold.
        /// </summary>
        public OverExposedSidToggle() : this(string.Empty, string.Empty, true, FileSystemRights.Write) { }

        public OverExposedSidToggle(string sidString, string description, bool isChecked, FileSystemRights threshold)
        {
            SidString = sidString;
            Description = description;
            _checked = isChecked;
            _threshold = threshold;
        }

        /// <summary>
        /// Init-only, so the SID and description are fixed once the object initializer completes.
        /// </summary>
        public string SidString { get => _sidString; init => _sidString = value; }
        public string Description { get => _description; init => _description = value; }

        public bool Checked
        {
            get => _checked;
            set
            {
                // Equality guard: assigning the current value raises no PropertyChanged, which
                // avoids redundant UI refreshes.
                if (_checked != value)
                {
                    _checked = value;
                    this.OnPropertyChanged(nameof(Checked));
                }
            }
        }

        public FileSystemRights Threshold
        {
            get => _threshold;
            set
            {
                // Same guard as Checked: an unchanged threshold does not notify listeners.
                if (_threshold != value)
                {
                    _threshold = value;
                    this.OnPropertyChanged(nameof(Threshold));
                }
            }
        }

        /// <summary>
        /// Returns a new list of eight entries on each call, all checked; callers can change it
        /// without touching any shared defaults. Thresholds differ per entry: Write for the broad
        /// login groups, Modify for the domain users pattern, Read for guest and anonymous entries.
        /// </summary>
        public static List<OverExposedSidToggle> CreateDefaults()
        {
            return new()
            {
                new(WellKnownSidHelper.EveryoneSidString, $"Everyone", true, FileSystemRights.Write),
                new(WellKnownSidHelper.AuthenticatedUsersSidString, $"Authenticated User", true, FileSystemRights.Write),
                new(WellKnownSidHelper.NetworkSidString, $"Network logins", true, FileSystemRights.Write),
                new(WellKnownSidHelper.LocalUsersSidString, $"Local User accounts", true, FileSystemRights.Write),
                new(WellKnownSidHelper.GuestsGroupSidString, $"Built-In Guests", true, FileSystemRights.Read),
                new(WellKnownSidHelper.DomainUsersGlobPattern, $"Domain Users", true, FileSystemRights.Modify),
                new(WellKnownSidHelper.DomainGuestsGlobPattern, $"Domain Guests", true, FileSystemRights.Read),
                new(WellKnownSidHelper.AnonymousLogonSidString, $"Anonymous", true, FileSystemRights.Read),
            };
        }

        /// <summary>
        /// Value equality over all four properties, so two toggles built with the same arguments
        /// compare equal.
        /// </summary>
        public override bool Equals(Object? obj)
        {
            if (obj is not OverExposedSidToggle other)
            {
                return false;
            }

            return (SidString == other.SidString
                && Description == other.Description
                && Checked == other.Checked
                && Threshold == other.Threshold);
        }

        /// <summary>
        /// Uses the same four properties as Equals. Checked and Threshold are mutable, so the hash
        /// of an instance changes when either is set.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(SidString, Description, Checked, Threshold);
        }
    }

    /// <summary>
    /// Aggregates file counts and byte sizes per extension for one named owner; totals are
    /// recomputed from FileTypeList on every read.
    /// </summary>
    public class OwnerData
    {
        /// <summary>
        /// Keys compare case-insensitively, so ".txt" and ".TXT" land in the same entry.
        /// </summary>
        public ConcurrentDictionary<string, FileTypeData> FileTypeList { get; set; } = new(StringComparer.OrdinalIgnoreCase);

        private string _name = string.Empty;

        public OwnerData() 
        {}

        public OwnerData(string ownerName)
        {
            Name = ownerName;
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // The setter routes each name through the account-name string cache before storing
                // it, including names set by the constructor.
                _name = StringCache.GetInstance(StringCacheCategory.AccountName).Intern(value);
            }
        }

        /// <summary>
        /// The byte size when the size preference is on, otherwise the file count.
        /// </summary>
        public long PreferredSpacialMetric { get { 
                // Reads the global project setting on each access, so the same owner reports a
                // different metric after that preference changes.
                if (Project.Instance.TreeMapPreferSizeMetric)
                {
                    return Size;
                }

                return Count;
            } }
        
        public long Size
        {
            get
            {
                // Sums over all file types on every call; with no types recorded the sum is 0.
                return this.FileTypeList.Values.Sum(e => e.Size);
            }
        }

        public int SizePerc
        {
            get
            {
                return 100;
            }
        }

        /// <summary>
        /// Total file count across all extensions, recomputed per read like Size.
        /// </summary>
        public long Count
        {
            get
            {
                return this.FileTypeList.Values.Sum(e => e.Count);
            }
        }
        
        public int CountPerc
        {
            get
            {
                return 100;
            }
        }

        public string SizeLabel
        {
            get
            {
                return Size.GetFileSizeString();
            }
        }

        public string Label
        {
            get
            {
                // Count uses the n0 format, giving group separators from the current culture, e.g.
                // "1,234 Files".
                return $"{Name} | {Size.GetFileSizeString()} | {Count:n0} Files";
            }
        }

        public bool IsFileTypeData => false;

        public int FileTypeCount => FileTypeList.Count;

        /// <summary>
        /// Guarded because Max on an empty sequence throws; an owner with no types reports 0.
        /// </summary>
        public long LargestFileTypeSize => FileTypeList.IsEmpty ? 0 : FileTypeList.Values.Max(e => e.Size);

        /// <summary>
        /// Picks the type with the highest file count, not the largest size. OrderByDescending is
        /// stable, so on a tie the first such entry in the dictionary's enumeration order wins.
        /// </summary>
        public string DominantFileType => FileTypeList.IsEmpty ? "None" : 
            FileTypeList.Values.OrderByDescending(e => e.Count).First().Ext;

        /// <summary>
        /// Share of all files held by the most common type, e.g. counts 3 and 1 give 3 / 4 * 100 =
        /// 75. Both guards return 0 rather than dividing by zero or calling Max on an empty list.
        /// </summary>
        public double DominantFileTypePercentage => Count > 0 && !FileTypeList.IsEmpty ? 
            (double)FileTypeList.Values.Max(e => e.Count) / Count * 100 : 0;

        /// <summary>
        /// String hash codes are randomized per process in .NET, so the colour slot for a given
        /// name is stable only within one run; when it returns, the value lies in 0 to 11.
        /// </summary>
        [IgnoreDataMember]
        public int ColorIndex => Math.Abs(Name.GetHashCode()) % 12; // Ensure non-negative value

        /// <summary>
        /// Keeps only the N largest children by each child's preferred metric, where N is the
        /// project's tree-map granularity setting read at enumeration time.
        /// </summary>
        public IEnumerable<FileTypeData> TopFileTypeData => FileTypeList.Values.OrderByDescending(o => o.PreferredSpacialMetric).Take(Project.Instance.TreeMapChildGranularity);

        /// <summary>
        /// Ordinal comparison, in descending order, so names sort by raw character code from Z
        /// toward A.
        /// </summary>
        public IEnumerable<FileTypeData> FileTypeDataByName => FileTypeList.Values.OrderByDescending(o => o.Name, StringComparer.Ordinal);

        /// <summary>
        /// Records one file: finds or creates the entry for the extension, then bumps its count and
        /// adds its size. E.g. calls with (".jpg", 100) and (".JPG", 50) leave one entry with Count
        /// 2 and Size 150.
        /// </summary>
        public void TrackFileType(string ext, long fileSize)
        {
            // The stored Ext is upper-cased from whichever call created the entry; the dictionary
            // key keeps the original casing. Parent links the child back to this owner.
            var fetchFileType = this.FileTypeList.GetOrAdd(key: ext, value: new FileTypeData() { Ext = ext.ToUpper(), Parent = this});

            fetchFileType.Count++;
            fetchFileType.Size += fileSize;
        }

        /// <summary>
        /// Builds a fixed-width plain-text summary followed by one block per file type, ordered by
        /// descending count.
        /// </summary>
        public string FormattedFullDetailsText 
        { 
            get
            {
                var sb = new StringBuilder("*****************************");
                sb.AppendLine();
                sb.AppendLine($"    {Name}");
                sb.AppendLine("*****************************");
                sb.AppendLine($"  SIZE  {SizeLabel}");
                sb.AppendLine($"  FILES {Count:n0}");
                sb.AppendLine($"  TYPES {FileTypeCount:n0}");
                sb.AppendLine($"  DOMINANT  {DominantFileType}  {DominantFileTypePercentage:n2}%");
                sb.AppendLine();
                sb.AppendLine("-----------------------------");
                sb.AppendLine($"----FILE TYPES({FileTypeCount})----");
                sb.AppendLine("-----------------------------");
                if (FileTypeList.Count > 0)
                {
                    // ToList takes a snapshot of the values before writing the per-type lines.
                    foreach (var ft in FileTypeList.Values.OrderByDescending(e => e.Count).ToList())
                    {
                        // Percentage of this owner's files held by the type, e.g. 25 of 200 files
                        // gives 12.50; a zero total gives 0 instead of a division by zero.
                        var ftPerc = ((Count > 0) ?(double)ft.Count / Count * 100 : 0);
                        sb.AppendLine($"     {ft.ExtLabel}");
                        sb.AppendLine($"       |->Count | {ft.Count:n0} | {ftPerc:n2}% | ");
                        sb.AppendLine($"       |->Size  | {ft.SizeLabel} | {ft.SizePerc}% | ");
                    }
                }
                else
                {
                    sb.AppendLine($"  No FileTypes Recorded");
                }
                sb.AppendLine();
                sb.AppendLine("*****************************");
                return sb.ToString();
            } 
        }
    }

    /// <summary>
    /// One access-control entry for a principal: rights, apply scope, allow/deny and inheritance,
    /// plus UI state flags, exposed as display strings and permission breakdowns.
    /// </summary>
    public class PermissionsItem
    {
        /// <summary>
        /// Bit flags stored in one byte. AllowSpecified marks whether Allow holds a real value,
        /// which lets the Allow property be nullable without a separate field; Visible, Expanded
        /// and Selected hold UI state only.
        /// </summary>
        [Flags]
        public enum Switches : byte
        {
            None = 0, 
            Inherited = 1,
            AllowSpecified = 2,
            Allow = 4,
            Visible = 8,
            Expanded = 16,
            Selected = 32,
            NoPropagateInherit = 64,
        }

        // Member variables for backing properties
        private Switches _switches;
        private ApplyScope _applyScope;
        private FileSystemRights _rights;
        private PermissionsReporter.Core.Model.SecurityPrincipalDetails _principalDetails;

        /// <summary>
        /// Every constructor sets a principal first, so GetPrincipal and the properties that read
        /// from it never start with a null field.
        /// </summary>
        public PermissionsItem() 
        {
            SetPrincipal(new PermissionsReporter.Core.Model.SecurityPrincipalDetails());
        }

        public PermissionsItem(PermissionsReporter.Core.Model.SecurityPrincipalDetails principalDetails) 
        {
            SetPrincipal(principalDetails);
        }

        /// <summary>
        /// Copies rights, scope, allow state, inheritance and no-propagate from another item but
        /// attaches a different principal. The Visible, Expanded and Selected flags are not copied
        /// and start cleared.
        /// </summary>
        public PermissionsItem(PermissionsReporter.Core.Model.SecurityPrincipalDetails principalDetails, PermissionsItem copyFrom) 
        {
            SetPrincipal(principalDetails);
            this.Allow = copyFrom.Allow;
            this.IsInherited = copyFrom.IsInherited;
            this.SetNoPropagateInherit(copyFrom.GetNoPropagateInherit());
            this.SetRights(copyFrom.GetRights());
            this.SetApplyScope(copyFrom.GetApplyScope());
        }

        /// <summary>
        /// Builds the item from a Windows access rule, using PermissionMapper to normalize the
        /// rights and derive scope and no-propagate from the rule.
        /// </summary>
        public PermissionsItem(PermissionsReporter.Core.Model.SecurityPrincipalDetails principalDetails, FileSystemAccessRule fsAccess) 
        {
            SetPrincipal(principalDetails);
            // An access rule is always Allow or Deny, so items built here always have a specified
            // Allow value.
            this.Allow = (fsAccess.AccessControlType == AccessControlType.Allow);
            this.IsInherited = fsAccess.IsInherited;
            this.SetRights(PermissionMapper.GetNormalizedRights(fsAccess));
            this.SetNoPropagateInherit(PermissionMapper.HasNoPropagateInherit(fsAccess));
            this.SetApplyScope(PermissionMapper.GetApplyScope(fsAccess));
        }

        /// <summary>
        /// ApplyScope RETR - Retreve the assigned scope for this entry.
        /// </summary>
        /// <returns>The currently assigned Scope for this entry</returns>
        public ApplyScope GetApplyScope()
        {
            return this._applyScope;
        }

        /// <summary>
        /// ApplyScope STOR - Allows the assigned scope of this item to be changed
        /// </summary>
        /// <param name="value">The new value to be set.</param>
        public void SetApplyScope(ApplyScope value)
        {
            this._applyScope = value;
        }

        /// <summary>
        /// Rights - RETR - Retrieves the assigned File System Rights level of this item.
        /// </summary>
        /// <returns>The currently assigned FileSystem Rights of this item</returns>
        public FileSystemRights GetRights()
        {
            return this._rights;
        }

        /// <summary>
        /// Rights - STOR - Allows the assigned FileSystem Rights of this item to be changed.
        /// </summary>
        /// <param name="value">The new value to be set.</param>
        public void SetRights(FileSystemRights value)
        {
            this._rights = value;
        }

        ///
        /// <summary>Retrieves the PrincipalDetails object alsociated with this Item.</summary>
        /// <returns>The object derived from the type(User/Group) of this Item</returns>
        ///
        public PermissionsReporter.Core.Model.SecurityPrincipalDetails GetPrincipal()
        {
            return this._principalDetails;
        }

        ///
        /// <summary>Sets the stored PrincipalDetails object.</summary>
        /// <param name="value">New value to set</param>
        ///
        public void SetPrincipal(PermissionsReporter.Core.Model.SecurityPrincipalDetails value)
        {
            this._principalDetails = value;
        }

        /// <summary>
        /// Whether the principal of this Item is enabled.
        /// </summary>
        /// <returns></returns>
        public bool IsPrincipalEnabled()
        {
            // Reads the principal's enabled state directly; see GetEnabledText for principals that
            // have no such state.
            return GetPrincipal().IsEnabled;
        }

        /// <summary>
        /// Wrapper over the Inherited bit in the packed switch byte.
        /// </summary>
        public bool IsInherited 
        { 
            get 
            {
                return this.HasSwitch(Switches.Inherited);
            }
            set
            {
                this.SetSwitch(Switches.Inherited, value);
            }
        }

        ///
        /// <summary> GET - NoPropagateInherit - RETR - Returns whether this item has the 'NoPropagateInherit' switch enabled. </summary>
        /// <returns></returns>
        ///
        public bool GetNoPropagateInherit()
        {
            return this.HasSwitch(Switches.NoPropagateInherit);
        }

        ///
        /// <summary>Sets whether or not this item has the 'NoPropagateInherit' switch enabled</summary>
        /// <param name="value">Whether or not this item has the 'NoPropagateInherit' option</param>
        ///
        public void SetNoPropagateInherit(bool value)
        {
            this.SetSwitch(Switches.NoPropagateInherit, value);
        }


        ///
        /// <summary>Whether this Item is granted(True) or denied(False) permission or undefined(null) with respect to the appointed Rights.</summary>
        ///

        public bool? Allow 
        {
            get
            {
                // Without the AllowSpecified bit the Allow bit is ignored, so a stale Allow bit
                // left by an earlier value cannot leak out.
                if (!this.HasSwitch(Switches.AllowSpecified))
                {
                    return null;
                }
                else
                {
                    return this.HasSwitch(Switches.Allow);
                }
            }
            set
            {
                // For true or false both bits are written, e.g. setting false from an empty state
                // clears Allow and sets AllowSpecified, giving 0b0000_0010.
                if (value != null)
                {
                    // ReSharper disable once PossibleInvalidOperationException
                    this.SetSwitch(Switches.Allow, value.Value);
                    this.SetSwitch(Switches.AllowSpecified, true);
                }
                else
                {
                    // Clearing only AllowSpecified leaves the Allow bit as it was; the getter
                    // masks it out.
                    this.SetSwitch(Switches.AllowSpecified, false);
                }
            }
        }

        public string TypeString
        {
            get
            {
                return this.GetPrincipal().TypeString;
            }
        }

        public string DisplayName
        {
            get
            {
                return this.GetPrincipal().DisplayName;
            }
        }

        public string AccountName
        {
            get
            {
                return this.GetPrincipal().AccountName;
            }
        }

        public string SidString
        {
            get
            {
                return this.GetPrincipal().SidString;
            }
        }

        /// <summary>
        /// Null from the principal is turned into an empty string so bindings and text output need
        /// no null checks.
        /// </summary>
        public string HistoricalSidString
        {
            get
            {
                return this.GetPrincipal().HistoricalSid ?? string.Empty;
            }
        }

        public bool WasResolvedFromHistoricalSid
        {
            get
            {
                return this.GetPrincipal().WasResolvedFromHistoricalSid;
            }
        }

        public string ParentGroupName
        {
            get
            {
                return this.GetPrincipal().ImmediateParentGroup;
            }
        }

        public SecurityIdentifier GetSid()
        {
            return this.GetPrincipal().Sid;
        }

        public PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType Type
        {
            get
            {
                return this.GetPrincipal().Type;
            }
        }

        /// <summary>
        /// The description depends on both the scope and the no-propagate flag, so two items with
        /// the same scope can read differently.
        /// </summary>
        public string ScopeString
        {
            get
            {
                return PermissionMapper.GetScopeDescription(this.GetApplyScope(), this.GetNoPropagateInherit());
            }
        }

        /// <summary>
        /// Three-way text for the nullable Allow: Unknown when unspecified, otherwise Deny or
        /// Allow.
        /// </summary>
        public string AllowDenyString
        {
            get
            {
                if (Allow == null)
                {
                    return CommonStrings.Unknown;
                }
                else
                {
                    // ReSharper disable once PossibleInvalidOperationException
                    return Allow==false ? CommonStrings.Deny : CommonStrings.Allow;
                }
            }
        }

        /// <summary>
        /// Returns empty text for principals that do not support an enabled state, so such rows
        /// show a blank instead of Yes or No.
        /// </summary>
        public string GetEnabledText()
        {
            string? result = null;

            if (!this.GetPrincipal().SupportsEnabledState) result = string.Empty;
            else if (!GetPrincipal().IsEnabled) result = CommonStrings.No;
            else result = CommonStrings.Yes;

            return result;
        }

        ///
        /// <summary>Generates a combined Assessment of the Risk posed by this feature based on its permissions and scope.</summary>
        /// <returns>A string describing the Risk of this feature</returns>
        ///
        public string RiskString
        {
            // Risk text is derived from the rights and the apply scope only; allow/deny and
            // inheritance are not passed in.
            get
            {
                return PermissionMapper.GetRiskDescription(GetRights(), this.GetApplyScope());
            }
        }

        /// <summary>
        /// Lazily builds one entry per right listed in PermissionMapper.RightsLabels, so each
        /// enumeration recomputes the list.
        /// </summary>
        public IEnumerable<PermissionEntry> AdvancedPermissionsList => PermissionMapper.RightsLabels.Keys
                        .Select(permBit => {
                            (string shortDesc, string perms) = PermissionMapper.GetRightsLabel(permBit);
                            // An entry carries the allow/deny state only when every bit of that
                            // right is present in the item's rights and Allow is specified. E.g. a
                            // right made of two bits, of which the item holds one, gets the
                            // stateless constructor.
                            return (this.GetRights() & permBit) != permBit || this.Allow == null
                            ? new PermissionEntry(shortDesc, perms, permBit)
                            : new PermissionEntry(shortDesc, perms, permBit, (bool)this.Allow);
                        });

        /// <summary>
        /// Maps the raw rights and scope onto the basic permission categories by way of
        /// PermissionMapper.
        /// </summary>
        public List<BasicPermissionType> GetBasicPermissions()
        {
            return PermissionMapper.GetBasicPermissions(this.GetRights(), this.GetApplyScope());
        }

        public string BasicPermissionDescription
        {
            get
            {
                return PermissionMapper.GetBasicPermissionsDescription(this.GetRights(), this.GetApplyScope());
            }
        }

        public string AdvancedPermissionsDescription
        {
            get
            {
                // Keeps only entries marked allowed or denied and joins their names one per line;
                // an item with no matching rights yields an empty string.
                return string.Join(System.Environment.NewLine, this.AdvancedPermissionsList.Where(e => e.Allow == true || e.Deny == true).Select(e => e.Name));
            }
        }

        /// <summary>
        /// Same filter as AdvancedPermissionsDescription, but each line holds the entry's
        /// abbreviation instead of its name.
        /// </summary>
        public string GetAdvancedPermissionsText()
        {
            return string.Join(Environment.NewLine, AdvancedPermissionsList.Where(e => e.Allow == true || e.Deny == true).Select( e => e.GetAbbreviation()));
        }

        /// <summary>
        /// Returns every declared ApplyScope value, for use as a list of choices.
        /// </summary>
        public static IEnumerable<ApplyScope> ApplyScopes
        {
            get
            {
                return Enum.GetValues<ApplyScope>();
            }
        }

        ///
        /// <summary>Produces a human-readable expansion of all permissions in this class, specifying which are Granted(True) and Denied(False).</summary>
        /// <returns>A list of permissions and their settings.</returns>
        ///
        public List<PermissionEntry> SimplePermissionsList
        {
            get
            {
                // Computed once and shared by every entry built below, rather than recomputed per
                // basic permission.
                var permType = GetBasicPermissions();
                // One entry per basic permission mapping, in the mapper's order; see
                // PaCreateListEntry for when an entry carries allow/deny.
                var result = PermissionMapper.BasicPermissionRights.Select(ps => this.PaCreateListEntry(permType, ps.Key, ps.Value)).ToList();
                // The Special entry is appended last and carries no rights value of its own,
                // unlike the entries built above.
                var kvpEmpty = GetBasicPermissionLabel(BasicPermissionType.Special);
                // Special is marked allow or deny only when the basic mapping reported it and
                // Allow is specified; otherwise it is added without a state.
                if (this.Allow != null && permType.Contains(BasicPermissionType.Special))
                {
                    result.Add(new(kvpEmpty.Item1, kvpEmpty.Item2, (bool)this.Allow));
                }
                else
                {
                    result.Add(new(kvpEmpty.Item1, kvpEmpty.Item2));
                }
                return result;
            }
        }

        ///
        /// <summary>Returns whether two instances of PermissionsItem are equal in every aspect.</summary>
        /// <param name="obj">An instance of PermissionsItem against which 'this' instance is compared</param>
        /// <returns>True if and only if 'this' and 'obj' are equal in all aspects</returns>
        ///
        public override bool Equals(Object? obj)
        {
            // Null and reference checks come first so IsSameAs only ever sees a distinct, non-null
            // PermissionsItem.
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj is not PermissionsItem item)
            {
                return false;
            }
            return this.IsSameAs(item);
        }

        /// <summary>
        /// Field-by-field comparison: scope, allow state, rights, inheritance, no-propagate and
        /// finally principal equality. The UI flags Visible, Expanded and Selected are not
        /// compared, so items differing only in them are equal.
        /// </summary>
        protected bool IsSameAs(PermissionsItem item)
        {
            bool success = false;
            // Nested checks stop at the first mismatch, so the principal comparison runs only when
            // all other fields match.
            if (this.GetApplyScope() == item.GetApplyScope())
            {
                if (this.Allow == item.Allow) {
                    if (this.GetRights() == item.GetRights())
                    {
                        if (this.IsInherited ==  item.IsInherited) {
                            if (this.GetNoPropagateInherit() == item.GetNoPropagateInherit()) {
                                success = (this.GetPrincipal().Equals(item.GetPrincipal()));
                            }
                        }
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// This function returns the Hash for a PermissionsItem
        /// instance. This is used by such functions that rely on instances to act as keys in key-value sets.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Hashes exactly the fields IsSameAs compares, which keeps equal items on equal hash
            // codes for dictionary and set use.
            return HashCode.Combine
                (
                this.GetApplyScope(),
                this.Allow,
                this.GetRights(),
                this.IsInherited,
                this.GetNoPropagateInherit(),
                this.GetPrincipal()
                );
        }

        public bool HasContainerScope()
        {
            return IsContainerScope(GetApplyScope());
        }

        /// <summary>
        /// Returns true for the four scopes listed below and false for every other ApplyScope
        /// value.
        /// </summary>
        public static bool IsContainerScope(ApplyScope scope)
        {
            switch(scope)
            {
                case ApplyScope.ThisFolderSubFoldersAndFiles:
                case ApplyScope.ThisFolderAndFiles:
                case ApplyScope.FilesOnly:
                case ApplyScope.SubFoldersAndFilesOnly:
                    return true;

                default:
                    return false;
            }
        }

        public static Dictionary<string, string> GetPermissionNameMap()
        {
            // Key is the abbreviation of each right and value its short label. ToDictionary throws
            // if two rights abbreviate to the same key.
            return PermissionMapper.RightsLabels
                .ToDictionary(e => PermissionEntry.Abbreviate(e.Key), e => e.Value.Item1);
        }

        /// <summary>
        /// One "abbreviation|label" pair per line, in the dictionary's enumeration order.
        /// </summary>
        public static string FormatPermissionMap()
        {
            return string.Join(Environment.NewLine, GetPermissionNameMap().Select(e => e.Key + "|" + e.Value));
        }

        /// <summary>
        /// Unlabelled types fall back to a pair of empty strings instead of throwing a missing-key
        /// exception.
        /// </summary>
        private static (string, string) GetBasicPermissionLabel(BasicPermissionType type)
        {
            return PermissionMapper.BasicPermissionLabels.GetValueOrDefault(type, (string.Empty, string.Empty));
        }

        /// <summary>
        /// Builds one basic-permission row: it has an allow/deny state only when the item's basic
        /// types include thisType and Allow is specified; otherwise the row lists the right without
        /// a state.
        /// </summary>
        private PermissionEntry PaCreateListEntry
            (
            List<BasicPermissionType> permType,
            BasicPermissionType thisType,
            FileSystemRights thisRight
            )
        {
            var kvp = GetBasicPermissionLabel(thisType);
            if (this.Allow != null && permType.Contains(thisType))
            {
                return new(kvp.Item1, kvp.Item2, thisRight, (bool)this.Allow);
            }
            else
            {
                return new(kvp.Item1, kvp.Item2, thisRight);
            }
        }

        // Return whether the bit(s) denoted by 'bit' are set
        public bool HasSwitch(Switches bit)
        {
            // True only when every requested bit is set; for a multi-bit mask a partial match
            // returns false, and None always returns true.
            return ((this._switches & bit) == bit);
        }

        // For the bit(s) denoted by 'bits', set their state to 'value'
        public void SetSwitch(Switches bits, bool value)
        {
            // Clearing uses the byte complement of the mask. E.g. with Inherited|Allow
            // (0b0000_0101), clearing Allow ANDs with 0b1111_1011 and leaves 0b0000_0001.
            if(value) this._switches |= bits; else this._switches &= (Switches)(~(byte)bits);
        }
    }
}
