/*
 * Holds four facts about one file-system access rule: whether it is included, allow or deny,
 * normalized rights, and apply scope. FromAccessRule builds an entry only for creator SIDs, taking
 * rights and scope from PermissionMapper. The scope checks delegate to PermissionsItem and
 * PermissionScopeHelper. Equality, hashing and deconstruction all cover the same four fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using PermissionsReporter.Model;

public readonly struct AccessRuleEntry : IEquatable<AccessRuleEntry>
{
    private readonly bool _isIncluded;
    private readonly bool _isAllow;
    private readonly FileSystemRights _fileSystemRights;
    private readonly ApplyScope _applyScope;

    public AccessRuleEntry(bool isIncluded, bool isAllow, FileSystemRights right, ApplyScope scope)
    {
        _isIncluded = isIncluded;
        _isAllow = isAllow;
        _fileSystemRights = right;
        _applyScope = scope;
    }

    public bool GetIncluded()
    {
        return _isIncluded;
    }

    public void SetIncluded(bool val)
    {
        Unsafe.AsRef(in _isIncluded) = val;
    }

    /// <summary>
    /// Unlike the other three fields, which have Set methods, Allow can only be set by an init
    /// accessor, meaning in a constructor or object initializer.
    /// </summary>
    public bool Allow
    {
        get => _isAllow;

        init => _isAllow = value;
    }

    public FileSystemRights GetRights()
    {
        return _fileSystemRights;
    }

    public void SetRights(FileSystemRights val)
    {
        Unsafe.AsRef(in _fileSystemRights) = val;
    }

    public ApplyScope GetScope()
    {
        return _applyScope;
    }

    public void SetScope(ApplyScope val)
    {
        Unsafe.AsRef(in _applyScope) = val;
    }

    /// <summary>
    /// Returns null when the SID is not a creator SID, so callers must handle a missing entry.
    /// </summary>
    public static AccessRuleEntry? FromAccessRule(SecurityIdentifier sid, FileSystemAccessRule f)
    {
        if (!PermissionScopeHelper.IsCreatorSid(sid))
        {
            return null;
        }

        // Included is true only for the creator-owner SID among the creator SIDs.
        return new AccessRuleEntry(PermissionScopeHelper.IsCreatorOwnerSid(sid), f.AccessControlType == AccessControlType.Allow, PermissionMapper.GetNormalizedRights(f), PermissionMapper.GetApplyScope(f));
    }

    public bool IsScopeValid()
    {
        return PermissionsItem.IsContainerScope(GetScope());
    }

    public bool AppliesToChildren()
    {
        return PermissionScopeHelper.HasSubFoldersOnly(GetScope());
    }

    /// <summary>
    /// Returns false for a null or empty list and stops at the first entry whose scope reaches
    /// subfolders.
    /// </summary>
    public static bool AnyAppliesToChildren(List<AccessRuleEntry>? entries)
    {
        if (entries == null)
        {
            return false;
        }

        for (int i = 0; i < entries.Count; i++)
        {
            if (entries[i].AppliesToChildren())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The labels between the values come from ResourceStringLoader, so the text follows the loaded
    /// resources.
    /// </summary>
    public override string ToString()
    {
        StringBuilder sb = new("{");
        sb.Append(ResourceStringLoader.GetString(401139673));

        // ToStringInternal always returns true, so a space is always written before the closing
        // brace.
        if (ToStringInternal(sb))
        {
            sb.Append(' ');
        }

        sb.Append('}');
        return sb.ToString();
    }

    private bool ToStringInternal(StringBuilder sb)
    {
        sb.Append(ResourceStringLoader.GetString(401128956));
        sb.Append(GetIncluded().ToString());
        sb.Append(ResourceStringLoader.GetString(401136593));
        sb.Append(Allow.ToString());
        sb.Append(ResourceStringLoader.GetString(401136576));
        sb.Append(GetRights().ToString());
        sb.Append(ResourceStringLoader.GetString(401136562));
        sb.Append(GetScope().ToString());
        sb.Append(ResourceStringLoader.GetString(401128916));
        sb.Append(IsScopeValid().ToString());
        sb.Append(ResourceStringLoader.GetString(401128910));
        sb.Append(AppliesToChildren().ToString());
        return true;
    }

    public static bool operator !=(AccessRuleEntry lhs, AccessRuleEntry rhs)
    {
        return !(lhs == rhs);
    }

    public static bool operator ==(AccessRuleEntry lhs, AccessRuleEntry rhs)
    {
        return lhs.Equals(rhs);
    }

    /// <summary>
    /// Folds the four field hashes in field order with the multiplier -1521134295, wrapping on
    /// overflow. For example, included true (bool hash 1) and allow false (0) give 1 * -1521134295
    /// + 0 = -1521134295 before rights and scope are added.
    /// </summary>
    public override int GetHashCode()
    {
        int hash = EqualityComparer<bool>.Default.GetHashCode(_isIncluded);
        hash = hash * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(_isAllow);
        hash = hash * -1521134295 + EqualityComparer<FileSystemRights>.Default.GetHashCode(_fileSystemRights);
        hash = hash * -1521134295 + EqualityComparer<ApplyScope>.Default.GetHashCode(_applyScope);
        return hash;
    }

    public override bool Equals(object? obj)
    {
        return obj is AccessRuleEntry item && Equals(item);
    }

    /// <summary>
    /// Two entries are equal only when all four fields match, which keeps this consistent with
    /// GetHashCode.
    /// </summary>
    public bool Equals(AccessRuleEntry other)
    {
        return _isIncluded == other._isIncluded && _isAllow == other._isAllow &&
               _fileSystemRights == other._fileSystemRights && EqualityComparer<ApplyScope>.Default.Equals(_applyScope, other._applyScope);
    }

    /// <summary>
    /// Lets callers write var (included, allow, rights, scope) = entry.
    /// </summary>
    public void Deconstruct(out bool included, out bool allow, out FileSystemRights rights, out ApplyScope scope)
    {
        included = GetIncluded();
        allow = Allow;
        rights = GetRights();
        scope = GetScope();
    }
}
