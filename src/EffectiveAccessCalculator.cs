/*
 * Decides whether a folder's inherited access entries agree with what its parent's entries would
 * pass down. Both sides are flattened into lists of AccessEntry keyed by SID and allow state, each
 * holding separate rights masks for the folder itself, its subfolders and its files, and the
 * MatchOptions flags decide which of SID, allow state, rights and scope take part. Creator-SID
 * parent entries with a subfolder scope are also gathered into a zone list and then merged into
 * the parent list under the SID of an owner entry they account for. The last step is either a
 * one-way cover of the folder's entries by the parent's, or a two-way cover for an exact match.
 * The working lists are per-thread and reused, so each call overwrites the lists of the previous
 * call on the same thread.
 */
using System;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Collections.Generic;
using PermissionsReporter.Model;
using PermissionsReporter.Utility;
using PermissionsReporter.ViewModel;
using Views;

static public class EffectiveAccessCalculator
{
    /// <summary>
    /// Four flags taken from FilterPermsMatchFields that say which parts of an entry are compared;
    /// a cleared flag makes AddEntry blank that part so all entries agree on it. Equality is by
    /// value over all four flags.
    /// </summary>
    struct MatchOptions: IEquatable<MatchOptions>
    {
        #region Fields
        bool m_sid_matched;
        bool m_allow;
        bool m_rights_matched;
        bool m_scope_matched;
        #endregion Fields

        #region Constructor
        public MatchOptions(bool sidMatched, bool allow,
            bool rightsMatched, bool scopeMatched)
        {
            m_sid_matched = sidMatched;
            m_allow = allow;
            m_rights_matched = rightsMatched;
            m_scope_matched = scopeMatched;
        }
        #endregion Constructor

        #region Properties
        public bool IsSidMatched()
        {
            return m_sid_matched;
        }
        public void SetSidMatched(bool value)
        {
            m_sid_matched = value;
        }

        /// <summary>
        /// Allow can only be set from a constructor or an object initializer, while the other three
        /// flags have setter methods.
        /// </summary>
        public bool Allow
        {
            get => m_allow;
            init => m_allow = value;
        }
        public bool IsRightsMatched()
        {
            return m_rights_matched;
        }
        public void SetRightsMatched(bool value)
        {
            m_rights_matched = value;
        }
        public bool IsScopeMatched()
        {
            return m_scope_matched;
        }
        public void SetScopeMatched(bool value)
        {
            m_scope_matched = value;
        }
        #endregion Properties

        #region Methods
        public override string ToString()
        {
            // The text is built from resource strings followed by each flag's True or False text;
            // AppendMembers returns true, so a space always comes before the closing brace.
            System.Text.StringBuilder sb = new System.Text.StringBuilder(ResourceStringLoader.GetString(401136614));
            sb.Append(ResourceStringLoader.GetString(401139673));
            if (AppendMembers(sb))
            {
                sb.Append(' ');
            }

            sb.Append('}');
            return sb.ToString();
        }

        private bool AppendMembers(System.Text.StringBuilder sb)
        {
            sb.Append(ResourceStringLoader.GetString(401139651));
            sb.Append(IsSidMatched().ToString());
            sb.Append(ResourceStringLoader.GetString(401136593));
            sb.Append(Allow.ToString());
            sb.Append(ResourceStringLoader.GetString(401136576));
            sb.Append(IsRightsMatched().ToString());
            sb.Append(ResourceStringLoader.GetString(401136562));
            sb.Append(IsScopeMatched().ToString());
            return true;
        }

        public static bool operator !=(MatchOptions left, MatchOptions right)
        {
            return !(left == right);
        }

        public static bool operator ==(MatchOptions left, MatchOptions right)
        {
            return left.Equals(right);
        }

        public override int GetHashCode()
        {
            // Folds the four flags in field order with a multiply-and-add step, so options that
            // Equals treats as equal give equal hashes.
            int hashCode = EqualityComparer<bool>.Default.GetHashCode(m_sid_matched);
            hashCode = hashCode * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(m_allow);
            hashCode = hashCode * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(m_rights_matched);
            hashCode = hashCode * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(m_scope_matched);
            return hashCode;
        }

        public override bool Equals(object obj)
        {
            return (obj is MatchOptions target && Equals(target));
        }

        public bool Equals(MatchOptions other)
        {
            return EqualityComparer<bool>.Default.Equals(m_sid_matched, other.m_sid_matched) &&
                   EqualityComparer<bool>.Default.Equals(m_allow, other.m_allow) &&
                   EqualityComparer<bool>.Default.Equals(m_rights_matched, other.m_rights_matched) &&
                   EqualityComparer<bool>.Default.Equals(m_scope_matched, other.m_scope_matched);
        }

        /// <summary>
        /// Lets a MatchOptions be split with tuple syntax, in the same order as the constructor.
        /// </summary>
        public void Deconstruct(out bool sidMatched, out bool allow,
            out bool rightsMatched, out bool scopeMatched)
        {
            sidMatched = IsSidMatched();
            allow = Allow;
            rightsMatched = IsRightsMatched();
            scopeMatched = IsScopeMatched();
        }
        #endregion Methods
    }

    /// <summary>
    /// One merged entry: Sid and AllowState together form the key FindEntry searches on, and the
    /// three masks hold rights for the folder itself, its subfolders and its files. A null Sid or
    /// AllowState means that part is not matched, and a default instance stands in for a missing
    /// entry with no rights.
    /// </summary>
    struct AccessEntry
    {
        public SecurityIdentifier Sid;
        public bool? AllowState;
        public FileSystemRights ThisFolderRights;
        public FileSystemRights SubFolderRights;
        public FileSystemRights FileRights;
    }

    /// <summary>
    /// Scratch lists kept per thread and reused by GetClearedList; thread-static fields start null
    /// on every thread, so the lists are created lazily.
    /// </summary>
    [ThreadStatic]
    private static List<AccessEntry> s_parentAcl;
    [ThreadStatic]
    private static List<AccessEntry> s_ownerAcl;
    [ThreadStatic]
    private static List<AccessEntry> s_zoneAcl;

    /// <summary>
    /// Key used by AssignZoneEntry when SIDs are matched but the folder has no owner SID.
    /// </summary>
    private static readonly SecurityIdentifier s_NullSid = new SecurityIdentifier(WellKnownSidType.NullSid, null);

    static public bool EvaluateEffectivePermissions(FolderNode folder,
        bool exactMatch, FilterPermsMatchFields matchFields)
    {
        FolderNode parent = folder.Parent;
        // A folder with no parent, or whose IsInherited flag is false, passes without any
        // comparison.
        if (parent == null || folder.IsInherited == false)
        {
            return true;
        }

        MatchOptions settings = new MatchOptions(
            (matchFields & FilterPermsMatchFields.FieldSid) != 0,
            (matchFields & FilterPermsMatchFields.FieldAllow) != 0,
            (matchFields & FilterPermsMatchFields.FieldRights) != 0,
            (matchFields & FilterPermsMatchFields.FieldScope) != 0);

        // Clearing has to come first because these lists still hold the previous call's entries on
        // this thread.
        List<AccessEntry> parentAcl = GetClearedList(ref s_parentAcl);
        List<AccessEntry> ownerAcl = GetClearedList(ref s_ownerAcl);
        List<AccessEntry> zone = GetClearedList(ref s_zoneAcl);
        CollectParentEntries(parent, settings, parentAcl, zone);
        CollectInheritedEntries(folder, settings, ownerAcl);
        // The owner SID is used only when SIDs are matched; otherwise every entry has a null SID
        // and the null key matches them all.
        SecurityIdentifier creatorSid = settings.IsSidMatched() ?
            folder.OwnerPrincipal?.Sid : null;
        int zoneCount = zone.Count;
        // Each zone entry is merged into parentAcl under a SID chosen by AssignZoneEntry, so
        // parentAcl grows during this loop while ownerAcl stays unchanged.
        for (int i = 0; i < zoneCount; i++)
        {
            AssignZoneEntry(zone[i], creatorSid, settings,
                parentAcl, ownerAcl);
        }

        // Placeholder rights are added only when the parent marks creator placeholders as excluded
        // and no zone entries were found.
        if (parent.CreatorPlaceholdersExcluded && zoneCount == 0)
        {
            ApplyCreatorPlaceholders(creatorSid, settings, parentAcl, ownerAcl);
        }

        // Non-exact mode only needs every inherited entry of the folder to be covered by the
        // parent's; exact mode also needs the reverse, so extra parent rights make it fail.
        if (exactMatch == false)
        {
            return CoversAll(parentAcl, ownerAcl);
        }
        else
        {
            return MatchesExactly(parentAcl, ownerAcl);
        }
    }

    /// <summary>
    /// Adds to parentAcl the this-folder rights that owner entries hold beyond the parent's, trying
    /// the creator's own entries first and then the others. When SIDs are not matched, sid is null
    /// and includeCreator is true, so the first pass already visits every entry and the second pass
    /// skips them all.
    /// </summary>
    static private void ApplyCreatorPlaceholders(SecurityIdentifier sid, MatchOptions settings,
        List<AccessEntry> parentAcl, List<AccessEntry> ownerAcl)
    {
        bool includeCreator = sid != null ||
            settings.IsSidMatched() == false;
        int matched = 0;
        if (includeCreator)
        {
            int count = ownerAcl.Count;
            // matched is shared by both passes, so at most two entries add rights in total.
            for (int i = 0; i < count && matched < 2; i++)
            {
                if (Equals(ownerAcl[i].Sid, sid) &&
                    MergeAddedRights(ownerAcl[i], settings, parentAcl))
                {
                    matched++;
                }
            }
        }

        int ownerCount = ownerAcl.Count;
        for (int index = 0; index < ownerCount && matched < 2; index++)
        {
            if (includeCreator && Equals(ownerAcl[index].Sid, sid))
            {
                continue;
            }

            if (MergeAddedRights(ownerAcl[index], settings, parentAcl))
            {
                matched++;
            }
        }
    }

    /// <summary>
    /// Works out what effective grants for this folder that the parent entry with the same key
    /// lacks; for example ReadData | WriteData against a parent with ReadData adds WriteData.
    /// Returns false and merges nothing when no this-folder right is new. Subfolder and file
    /// differences are carried along only when scope is not matched.
    /// </summary>
    static private bool MergeAddedRights(AccessEntry effective, MatchOptions settings,
        List<AccessEntry> parentAcl)
    {
        int parentIndex = FindEntry(parentAcl, effective.Sid, effective.AllowState);
        AccessEntry parentEntry = (parentIndex >= 0) ? parentAcl[parentIndex] : new AccessEntry();
        FileSystemRights addedView = effective.ThisFolderRights & ~parentEntry.ThisFolderRights;
        if (addedView == 0)
        {
            return false;
        }

        AccessEntry added = new AccessEntry
        {
            AllowState = effective.AllowState,
            ThisFolderRights = addedView
        };
        if (settings.IsScopeMatched() == false)
        {
            added.SubFolderRights = effective.SubFolderRights & ~parentEntry.SubFolderRights;
            added.FileRights = effective.FileRights & ~parentEntry.FileRights;
        }

        MergeEntry(parentAcl, effective.Sid, added);
        return true;
    }

    /// <summary>
    /// Returns the list emptied, creating it with room for 16 entries on first use on this thread;
    /// the ref stores a newly created list back into the thread-static field.
    /// </summary>
    private static List<AccessEntry> GetClearedList(ref List<AccessEntry> target)
    {
        if (target == null)
        {
            target = new List<AccessEntry>(16);
        }
        target.Clear();
        return target;
    }

    /// <summary>
    /// Turns the parent's permission nodes into entries and drops any node whose resolved scope is
    /// null. Non-creator SIDs go straight into parentAcl. A creator-SID node whose apply scope
    /// passes HasSubFoldersOnly also adds a this-folder-only copy to zone, and it adds to parentAcl
    /// under its own SID when ResolveInheritedScope returns a scope.
    /// </summary>
    static private void CollectParentEntries(FolderNode parent, MatchOptions settings,
        List<AccessEntry> parentAcl, List<AccessEntry> zone)
    {
        if (!parent.HasPermissionsNodes)
        {
            return;
        }

        ObservableDispatchedCollection<PermissionsNode> nodes = parent.PermissionsNodes;
        int count = nodes.Count;
        for (int i = 0; i < count; i++)
        {
            PermissionsNode acl = nodes[i];
            ApplyScope? scope = PermissionScopeHelper.ResolveApplyScope(acl.GetApplyScope(), acl.GetNoPropagateInherit());
            if (scope == null)
            {
                continue;
            }

            if (PermissionScopeHelper.IsCreatorSid(acl.GetSid()) == false)
            {
                AddEntry(parentAcl, acl.GetSid(), acl.Allow,
                    acl.GetRights(), scope.Value, settings);
                continue;
            }

            if (PermissionScopeHelper.HasSubFoldersOnly(acl.GetApplyScope()))
            {
                // The zone copy has no SID because AssignZoneEntry chooses the SID when it merges
                // the copy into parentAcl.
                AddEntry(zone, null, acl.Allow, acl.GetRights(),
                    ApplyScope.ThisFolderOnly, settings);
            }

            ApplyScope? inheritedScope = PermissionScopeHelper.ResolveInheritedScope(acl.GetApplyScope(), acl.GetNoPropagateInherit());
            if (inheritedScope != null)
            {
                AddEntry(parentAcl, acl.GetSid(), acl.Allow,
                    acl.GetRights(), inheritedScope.Value, settings);
            }
        }
    }

    /// <summary>
    /// Only the folder's inherited nodes go into ownerAcl, each with its own apply scope, so
    /// explicit entries take no part in the comparison.
    /// </summary>
    static private void CollectInheritedEntries(FolderNode folder, MatchOptions settings,
        List<AccessEntry> ownerAcl)
    {
        if (!folder.HasPermissionsNodes)
        {
            return;
        }

        ObservableDispatchedCollection<PermissionsNode> nodes = folder.PermissionsNodes;
        int count = nodes.Count;
        for (int i = 0; i < count; i++)
        {
            PermissionsNode acl = nodes[i];
            if (acl.IsInherited)
            {
                AddEntry(ownerAcl, acl.GetSid(), acl.Allow,
                    acl.GetRights(), acl.GetApplyScope(), settings);
            }
        }
    }

    /// <summary>
    /// Chooses the SID under which a zone entry is merged into parentAcl. The order is: the folder
    /// owner's SID if its entry supplies a right the parent lacks; the first owner entry that does
    /// so; the owner's SID if its entry merely covers the zone entry; and last, the owner's SID,
    /// the null SID when SIDs are matched and there is no owner, or null when SIDs are not matched.
    /// </summary>
    static private void AssignZoneEntry(AccessEntry entry,
        SecurityIdentifier sid, MatchOptions settings,
        List<AccessEntry> parentAcl, List<AccessEntry> ownerAcl)
    {
        // includeCreator is false only when SIDs are matched and the folder has no owner SID, and
        // then the owner-specific steps are skipped.
        bool includeCreator = sid != null ||
            settings.IsSidMatched() == false;
        if (includeCreator && IsEntryContributing(ownerAcl, parentAcl, sid, entry))
        {
            MergeEntry(parentAcl, sid, entry);
            return;
        }

        int ownerCount = ownerAcl.Count;
        for (int i = 0; i < ownerCount; i++)
        {
            AccessEntry owner = ownerAcl[i];
            if (IsEntryContributing(ownerAcl, parentAcl, owner.Sid, entry))
            {
                MergeEntry(parentAcl, owner.Sid, entry);
                return;
            }
        }

        if (includeCreator)
        {
            int index = FindEntry(ownerAcl, sid, entry.AllowState);
            if (index >= 0 && Covers(ownerAcl[index], entry))
            {
                MergeEntry(parentAcl, sid, entry);
                return;
            }
        }

        MergeEntry(parentAcl, settings.IsSidMatched() ? sid ?? s_NullSid : null, entry);
    }

    /// <summary>
    /// True when ownerAcl has an entry for sid with the same allow state that covers all of
    /// required, and that entry holds at least one required right, in any mask, that the parent
    /// entry with the same key lacks. For example, with required this-folder ReadData and an owner
    /// entry with ReadData, the result is true with no parent entry and false if the parent already
    /// has ReadData.
    /// </summary>
    static private bool IsEntryContributing(List<AccessEntry> ownerAcl, List<AccessEntry> parentAcl,
        SecurityIdentifier sid, AccessEntry required)
    {
        int ownerIndex = FindEntry(ownerAcl, sid, required.AllowState);
        if (ownerIndex < 0)
        {
            return false;
        }

        AccessEntry ownerEntry = ownerAcl[ownerIndex];
        if (Covers(ownerEntry, required) == false)
        {
            return false;
        }

        int parentIndex = FindEntry(parentAcl, sid, required.AllowState);
        AccessEntry parentEntry = (parentIndex < 0) ? new AccessEntry() : parentAcl[parentIndex];
        return (ownerEntry.ThisFolderRights & ~parentEntry.ThisFolderRights & required.ThisFolderRights) != 0 ||
            (ownerEntry.SubFolderRights & ~parentEntry.SubFolderRights & required.SubFolderRights) != 0 ||
            (ownerEntry.FileRights & ~parentEntry.FileRights & required.FileRights) != 0;
    }

    /// <summary>
    /// Builds one entry from a node and ORs it into acl. When rights are not matched, every node
    /// adds only ListDirectory, so only presence per scope is compared. When scope is not matched,
    /// every node counts for all three scopes, and cleared SID or allow flags blank those key parts
    /// so such entries merge together.
    /// </summary>
    static private void AddEntry(List<AccessEntry> acl, SecurityIdentifier sid,
        bool? allow, FileSystemRights accessMask,
        ApplyScope scope, MatchOptions settings)
    {
        FileSystemRights view = settings.IsRightsMatched() ?
            accessMask : FileSystemRights.ListDirectory;
        if (settings.IsScopeMatched() == false)
        {
            scope = ApplyScope.ThisFolderSubFoldersAndFiles;
        }
        AccessEntry fragment = new AccessEntry
        {
            Sid = settings.IsSidMatched() ? sid : null,
            AllowState = settings.Allow ? allow : null
        };
        // Each scope bit that is set fills the matching mask with the same view.
        if ((scope & ApplyScope.ThisFolderOnly) != 0)
        {
            fragment.ThisFolderRights = view;
        }

        if ((scope & ApplyScope.SubFoldersOnly) != 0)
        {
            fragment.SubFolderRights = view;
        }

        if ((scope & ApplyScope.FilesOnly) != 0)
        {
            fragment.FileRights = view;
        }

        MergeEntry(acl, fragment.Sid, fragment);
    }

    /// <summary>
    /// Adds value under sid when no entry has that SID and allow state; otherwise ORs its three
    /// masks into the existing entry and keeps that entry's Sid. AccessEntry is a struct, so the
    /// changed copy has to be written back into the list.
    /// </summary>
    static private void MergeEntry(List<AccessEntry> acl, SecurityIdentifier sid, AccessEntry value)
    {
        int index = FindEntry(acl, sid, value.AllowState);
        if (index < 0)
        {
            value.Sid = sid;
            acl.Add(value);
        }
        else
        {
            AccessEntry existing = acl[index];
            existing.ThisFolderRights |= value.ThisFolderRights;
            existing.SubFolderRights |= value.SubFolderRights;
            existing.FileRights |= value.FileRights;
            acl[index] = existing;
        }
    }

    /// <summary>
    /// Linear search for the first entry with the same SID and allow state: two null allow states
    /// match, but null never matches true or false, and the static Equals treats two null SIDs as
    /// equal.
    /// </summary>
    static private int FindEntry(List<AccessEntry> acl, SecurityIdentifier sid, bool? allow)
    {
        int count = acl.Count;
        for (int index = 0; index < count; index++)
        {
            AccessEntry entry = acl[index];
            bool? entryAllow = entry.AllowState;
            bool? targetAllow = allow;
            if (entryAllow.GetValueOrDefault() == targetAllow.GetValueOrDefault() &&
                entryAllow.HasValue == targetAllow.HasValue &&
                Equals(entry.Sid, sid))
            {
                return index;
            }
        }
        return -1;
    }

    /// <summary>
    /// True when every right in each of required's three masks is also in the same mask of
    /// available, so an all-zero required is always covered.
    /// </summary>
    static private bool Covers(AccessEntry available, AccessEntry required)
    {
        return (required.ThisFolderRights & ~available.ThisFolderRights) == 0 &&
            (required.SubFolderRights & ~available.SubFolderRights) == 0 &&
            (required.FileRights & ~available.FileRights) == 0;
    }

    /// <summary>
    /// Both directions must hold, so the two lists have to grant the same rights for every key,
    /// apart from entries whose masks are all zero.
    /// </summary>
    static private bool MatchesExactly(List<AccessEntry> left, List<AccessEntry> right)
    {
        return CoversAll(left, right) &&
            CoversAll(right, left);
    }

    /// <summary>
    /// Checks that every entry in right is covered by the left entry with the same key, with a
    /// missing one counting as empty. A right entry that has rights but no partner fails, and an
    /// empty right list passes.
    /// </summary>
    static private bool CoversAll(List<AccessEntry> left, List<AccessEntry> right)
    {
        int count = right.Count;
        for (int index = 0; index < count; index++)
        {
            AccessEntry rightEntry = right[index];
            int leftIndex = FindEntry(left, rightEntry.Sid,
                rightEntry.AllowState);
            AccessEntry leftEntry = (leftIndex < 0) ? new AccessEntry() : left[leftIndex];
            if (Covers(leftEntry, rightEntry) == false)
            {
                return false;
            }
        }
        return true;
    }
}
