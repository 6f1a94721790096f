/*
 * Represents one file in a permissions report tree as a FileSystemNode under a FolderNode parent,
 * and turns its permission findings into display text. It holds two findings lists: permission
 * differences and over-exposed entries. Callers fill them through the setters or the Add methods,
 * which create each list on first use, and the Has properties treat a null list and an empty list
 * alike. ReasonString, the owner, folder and inheritance properties, the icon properties and
 * BuildDetailsText read that state for views, and BuildDetailsText reuses the others. The selected
 * tab index is kept in a static weak table instead of a field on the node.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Media;
using LinkDotNet.StringBuilder;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Shell;
using static PermissionsReporter.Core.Shell.ShellEx;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;
using Views;

public sealed class FileAccessNode : FileSystemNode
{
    #region fields

    /// <summary>
    /// Null until a list is assigned or the first Add call. When set through FilePermissionsDiffs
    /// it holds the caller's own list, so later Add calls append to that same list.
    /// </summary>
    private List<PermissionDifference> _filePermissionsDiffs;
    /// <summary>
    /// Same lifecycle as _filePermissionsDiffs: null until assigned or first added to, and it may
    /// be a list the caller still holds.
    /// </summary>
    private List<FileOverExposedEntry> _overExposedEntries;

    /// <summary>
    /// Keyed weakly by node, so a stored tab index costs nothing on nodes that never set one. An
    /// entry lives only as long as its node and does not keep the node from being collected.
    /// StrongBox lets the setter update the value in place.
    /// </summary>
    private static readonly ConditionalWeakTable<FileAccessNode, StrongBox<byte>> SelectedTabIndexTable = new ConditionalWeakTable<FileAccessNode, StrongBox<byte>>();
    #endregion

    public FileAccessNode()
        : base()
    {

    }

    /// <summary>
    /// Sets only the tree position, name and modified time. The lists, switches and principal stay
    /// at their defaults until filled in.
    /// </summary>
    public FileAccessNode(FolderNode parent, string name, DateTime modified)
        : base()
    {
        this.Parent = parent;
        this.Name = name;
        this.Modified = modified;
    }

    #region properties

    public bool IsInherited
    {
        get
        {
            return HasSwitch(Switches.Inherited);
        }
        set
        {
            SetSwitch(Switches.Inherited, value);
        }
    }

    /// <summary>
    /// True when there is at least one over-exposed entry or the IsFlagged switch is on. The setter
    /// only turns the switch on, and only when no entries exist; assigning false changes nothing,
    /// so a flagged node stays over-exposed.
    /// </summary>
    public bool IsOverExposed
    {
        get
        {
            return HasOverExposedEntries || HasSwitch(Switches.IsFlagged);
        }
        set
        {
            if (value && !HasOverExposedEntries)
            {
                SetSwitch(Switches.IsFlagged, true);
            }
        }
    }

    /// <summary>
    /// Joins up to three parts with ", ": the non-inherited label, the over-exposed part, and the
    /// difference count plus label. The over-exposed part is the entry count plus label, or the
    /// bare label when the node is only flagged. A non-inherited node with 2 entries and 3 diffs
    /// gives NonInherited, then "2 " plus OverExposedLabel, then "3 " plus
    /// PermissionDifferencesLabel. An inherited node with nothing found gives an empty string.
    /// </summary>
    public string ReasonString
    {
        get
        {
            // Starts on a 128-char stack buffer so short reasons need no heap buffer. The using
            // releases any larger buffer the builder takes if the text outgrows it.
            using (ValueStringBuilder stbReason = new ValueStringBuilder(stackalloc char[128]))
            {
                if (!IsInherited)
                {
                    stbReason.Append(CommonStrings.NonInherited);
                }

                if (IsOverExposed)
                {
                    // The separator is added only after an earlier part, so the text never begins
                    // with a comma.
                    if (stbReason.Length > 0)
                    {
                        stbReason.Append(", ");
                    }

                    if (HasOverExposedEntries)
                    {
                        stbReason.Append(this.OverExposedEntries.Count.ToString());
                        stbReason.Append(' ');
                        stbReason.Append(CommonStrings.OverExposedLabel);
                    }
                    else
                    {
                        stbReason.Append(CommonStrings.OverExposedLabel);
                    }
                }

                if (HasDiffPermissions)
                {
                    if (stbReason.Length > 0)
                    {
                        stbReason.Append(", ");
                    }

                    if (FilePermissionsDiffs.Count > 0)
                    {
                        stbReason.Append(FilePermissionsDiffs.Count.ToString());
                        stbReason.Append(' ');
                        stbReason.Append(PropertyStrings.PermissionDifferencesLabel);
                    }
                    else
                    {
                        stbReason.Append(PropertyStrings.PermissionDifferencesLabel);
                    }
                }

                return stbReason.ToString();
            }
        }
    }

    public List<PermissionDifference> FilePermissionsDiffs
    {
        get
        {
            return _filePermissionsDiffs;
        }
        set
        {
            _filePermissionsDiffs = value;
        }
    }

    /// <summary>
    /// A null list and an empty list both count as having no differences.
    /// </summary>
    public bool HasDiffPermissions
    {
        get
        {
            List<PermissionDifference> diffs = FilePermissionsDiffs;
            return diffs != null && diffs.Count > 0;
        }
    }

    public List<FileOverExposedEntry> OverExposedEntries
    {
        get
        {
            return _overExposedEntries;
        }
        set
        {
            _overExposedEntries = value;
        }
    }

    /// <summary>
    /// A null list and an empty list both count as having no entries, which also decides whether
    /// the IsOverExposed setter may set the flag.
    /// </summary>
    public bool HasOverExposedEntries
    {
        get
        {
            List<FileOverExposedEntry> entries = OverExposedEntries;
            return entries != null && entries.Count > 0;
        }
    }

    public SecurityPrincipalInfo Principal
    {
        get
        {
            return this.principalInfo;
        }
        set
        {
            this.principalInfo = value;
        }
    }

    /// <summary>
    /// Falls back to the Unknown label when no principal is set or its account name is null.
    /// </summary>
    public string Owner
    {
        get
        {
            return this.principalInfo?.AccountName ?? CommonStrings.Unknown;
        }
    }

    /// <summary>
    /// Empty rather than null for a node without a parent, so string building needs no null check.
    /// </summary>
    public string FolderPath
    {
        get
        {
            return Parent?.FullPath ?? string.Empty;
        }
    }

    public string InheritanceDescription
    {
        get
        {
            if (IsInherited)
            {
                return CommonStrings.Inherited;
            }
            else
            {
                return CommonStrings.NonInherited;
            }
        }
    }

    /// <summary>
    /// Reads as 0 for a node whose index was never set. The setter creates the table entry on first
    /// write.
    /// </summary>
    public byte SelectedTabIndex
    {
        get
        {
            if (!SelectedTabIndexTable.TryGetValue(this, out var value))
            {
                return 0;
            }

            return value.Value;
        }
        set
        {
            SelectedTabIndexTable.GetOrCreateValue(this).Value = value;
        }
    }

    #region Icon Properties
    /// <summary>
    /// Looks the icon up by Name only. On any failure other than OutOfMemoryException it falls back
    /// to SharedAccessQuery.GetFileIcon, while out-of-memory still propagates.
    /// </summary>
    public ImageSource ShellIconSmall
    {
        get
        {
            try
            {
                return ShellIconProvider.GetShellIcon(Name, IconSizeEnum.SmallIconSize, false);
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                return SharedAccessQuery.GetFileIcon(Name, false, false);
            }
        }
    }

    /// <summary>
    /// Uses the same fallback call as ShellIconSmall, so on failure both sizes return the same icon
    /// request.
    /// </summary>
    public ImageSource ShellIconLarge
    {
        get
        {
            try
            {
                return ShellIconProvider.GetShellIcon(Name, IconSizeEnum.ExtraLargeIconSize, false);
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                return SharedAccessQuery.GetFileIcon(Name, false, false);
            }
        }
    }
    #endregion
    #endregion

    #region methods

    /// <summary>
    /// Returns the extension with its leading dot, e.g. ".docx" for "report.docx", or the NotSet
    /// label when Name has none, as with "README".
    /// </summary>
    public string GetExtensionOrNotSet()
    {
        string extStr = System.IO.Path.GetExtension(this.Name);
        if (string.IsNullOrEmpty(extStr))
        {
            return CommonStrings.NotSet;
        }
        return extStr;
    }

    /// <summary>
    /// Creates the list on first use, sized to the incoming count, then appends. A null argument
    /// throws: NullReferenceException when no list exists yet, otherwise ArgumentNullException from
    /// AddRange.
    /// </summary>
    public void AddFilePermissionDiffs(List<PermissionDifference> diffs)
    {
        if (_filePermissionsDiffs == null)
        {
            _filePermissionsDiffs = new List<PermissionDifference>(diffs.Count);
        }
        _filePermissionsDiffs.AddRange(diffs);
    }

    /// <summary>
    /// Creates the list on first use, then appends. Duplicates are not checked, so the same
    /// difference added twice is counted twice.
    /// </summary>
    public void AddFilePermissionDiff(PermissionDifference permDiff)
    {
        if (_filePermissionsDiffs == null)
        {
            _filePermissionsDiffs = new List<PermissionDifference>();
        }
        _filePermissionsDiffs.Add(permDiff);
    }

    public void AddOverExposedEntry(FileOverExposedEntry entry)
    {
        if (_overExposedEntries == null)
        {
            _overExposedEntries = new List<FileOverExposedEntry>();
        }
        _overExposedEntries.Add(entry);
    }

    /// <summary>
    /// Follows the same lazy creation and null-argument behaviour as AddFilePermissionDiffs.
    /// </summary>
    public void AddOverExposedEntries(List<FileOverExposedEntry> entries)
    {
        if (_overExposedEntries == null)
        {
            _overExposedEntries = new List<FileOverExposedEntry>(entries.Count);
        }
        _overExposedEntries.AddRange(entries);
    }

    /// <summary>
    /// Builds a plain-text report. It starts with a header naming the file, then one line each for
    /// path, folder, owner, modified time, inheritance and reasons. A differences section and an
    /// over-exposed section follow. Each section header shows its count, 0 when the list is null,
    /// then four indented lines per item, or the None label when there are none.
    /// </summary>
    public string BuildDetailsText()
    {
        StringBuilder stb = new StringBuilder();
        // Appended after an account name when that item is inherited.
        string inheritedSep = " " + NodeViewStrings.InheritedIndicator;
        stb.AppendLine("===========");
        stb.AppendLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, NodeViewStrings.FileDetailsHeaderFormat, this.Name));
        stb.AppendLine("===========");
        stb.AppendLine($"{CommonStrings.FullPathLabel}: {this.FullPath}");
        stb.AppendLine($"{CommonStrings.FolderLabel}: {this.FolderPath}");
        stb.AppendLine($"{CommonStrings.OwnerLabel}: {this.Owner}");
        // The G format uses the current culture's general date with long time pattern.
        stb.AppendLine($"{CommonStrings.ModifiedLabel}: {this.Modified:G}");
        stb.AppendLine($"{CommonStrings.InheritanceLabel}: {this.InheritanceDescription}");
        stb.AppendLine($"{NodeViewStrings.InclusionReasonLabel}: {this.ReasonString}");

        stb.AppendLine();
        stb.AppendLine("***********");
        var diffCount = this.FilePermissionsDiffs == null ? 0 : this.FilePermissionsDiffs.Count;
        stb.AppendLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, NodeViewStrings.PermissionDifferencesHeaderFormat, diffCount));
        stb.AppendLine("***********");
        if (this.HasDiffPermissions)
        {
            foreach (PermissionDifference diff in this.FilePermissionsDiffs)
            {
                string isInheritedStr = diff.IsInherited ? inheritedSep : string.Empty;
                stb.AppendLine($"   {diff.AllowDenyString}: {diff.AccountName}{isInheritedStr}");
                stb.AppendLine($"      {NodeViewStrings.DifferenceLabel}: {diff.ReasonString}");
                stb.AppendLine($"      {NodeViewStrings.PermissionLabel}: {diff.BasicPermissionDescription}");
                stb.AppendLine($"      {NodeViewStrings.ScopeLabel}: {diff.ScopeString}");
            }
        }
        else
        {
            stb.AppendLine($"   {CommonStrings.None}");
        }

        stb.AppendLine();
        stb.AppendLine("***********");
        var entryCount = this.OverExposedEntries == null ? 0 : this.OverExposedEntries.Count;
        stb.AppendLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, NodeViewStrings.OverExposedEntriesHeaderFormat, entryCount));
        stb.AppendLine("***********");
        if (this.HasOverExposedEntries)
        {
            foreach (FileOverExposedEntry entry in this.OverExposedEntries)
            {
                string isInheritedStr = entry.IsInherited ? inheritedSep : string.Empty;
                stb.AppendLine($"   {entry.AllowDenyString}: {entry.AccountName}{isInheritedStr}");
                stb.AppendLine($"      {NodeViewStrings.ThresholdLabel}: {entry.ThresholdDescription}");
                stb.AppendLine($"      {NodeViewStrings.GrantedLabel}: {entry.BasicPermissionDescription}");
                stb.AppendLine($"      {NodeViewStrings.ScopeLabel}: {entry.ScopeString}");
            }
        }
        else
        {
            stb.AppendLine($"   {CommonStrings.None}");
        }

        stb.AppendLine();
        stb.AppendLine("===========");
        return stb.ToString();
    }

    #endregion
}
