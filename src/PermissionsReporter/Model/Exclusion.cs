using System;
using System.Collections.Generic;
using System.Globalization;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Strings;

namespace PermissionsReporter.Model;

/// <summary>
/// Represents a rule for excluding folders from scanning based on their path or name.
/// </summary>
public class Exclusion
{
    /// <summary>
    /// Enumerates the supported comparison operators for folder exclusions.
    /// </summary>
    public enum ExclusionOperator : byte
    {
        /// <summary>
        /// Folder path or name is equal to the specified string.
        /// </summary>
        [LocalizedDescription(nameof(EnumStrings.ExclusionOperatorIsEqualTo), typeof(EnumStrings))]
        IsEqualTo,

        /// <summary>
        /// Folder path or name contains the specified substring.
        /// </summary>
        [LocalizedDescription(nameof(EnumStrings.ExclusionOperatorContains), typeof(EnumStrings))]
        Contains,

        /// <summary>
        /// Folder path or name begins with the specified substring.
        /// </summary>
        [LocalizedDescription(nameof(EnumStrings.ExclusionOperatorBeginsWith), typeof(EnumStrings))]
        BeginsWith,

        /// <summary>
        /// Folder path or name ends with the specified substring.
        /// </summary>
        [LocalizedDescription(nameof(EnumStrings.ExclusionOperatorEndsWith), typeof(EnumStrings))]
        EndsWith,

        /// <summary>
        /// Folder path or name is not equal to the specified string.
        /// </summary>
        [LocalizedDescription(nameof(EnumStrings.ExclusionOperatorIsNotEqualTo), typeof(EnumStrings))]
        IsNotEqualTo,

        /// <summary>
        /// Folder path or name does not contain the specified substring.
        /// </summary>
        [LocalizedDescription(nameof(EnumStrings.ExclusionOperatorDoesNotContain), typeof(EnumStrings))]
        DoesNotContain,

        /// <summary>
        /// Folder path or name does not begin with the specified substring.
        /// </summary>
        [LocalizedDescription(nameof(EnumStrings.ExclusionOperatorDoesNotBeginWith), typeof(EnumStrings))]
        DoesNotBeginWith,

        /// <summary>
        /// Folder path or name does not end with the specified substring.
        /// </summary>
        [LocalizedDescription(nameof(EnumStrings.ExclusionOperatorDoesNotEndWith), typeof(EnumStrings))]
        DoesNotEndWith
    }


    /// <summary>
    /// Gets or sets the path or name pattern to match for exclusion.
    /// </summary>
    public string PathOrName { get; set; } = string.Empty;


    /// <summary>
    /// Initializes a new instance of the <see cref="Exclusion"/> class.
    /// </summary>
    public Exclusion()
    {
    }


    /// <summary>
    /// Enumerates the types of exclusions that can be applied to folders.
    /// </summary>
    public enum ExclusionType : byte
    {
        /// <summary>
        /// Specifies that the exclusion applies to a specific folder path.
        /// </summary>
        FolderPath,

        /// <summary>
        /// Specifies that the exclusion applies by folder name, regardless of its path.
        /// </summary>
        FolderName
    }

    /// <summary>
    /// Specifies the type of folder for this exclusion.
    /// </summary>
    public ExclusionType Type { get; set; }


    /// <summary>
    /// Gets or sets the comparison operator used to match the folder <b>name</b> (only valid for <see cref="ExclusionType.FolderName"/>).
    /// </summary>
    public ExclusionOperator ExclusionOp { get; set; }


    /// <summary>
    /// Gets the human-readable label for this exclusion rule.
    /// </summary>
    public string Label => Type == ExclusionType.FolderPath
        ? PathOrName
        : string.Format(CultureInfo.CurrentCulture, ExclusionStrings.FolderNameLabelFormat, ExclusionOp.GetEnumDescription().ToLower(CultureInfo.CurrentCulture), PathOrName);


    /// <summary>
    /// Enumerates the reasons why a folder may be excluded from access or reporting.
    /// </summary>
    public enum ExclusionReason : byte
    {
        /// <summary>
        /// NotExcluded has value 0, so a default ExclusionReason means not excluded.
        /// </summary>
        NotExcluded,
        ExcludedByPath,
        ExcludedByName,
        ExcludedHiddenOrSystemFolder,
        ExcludedJunctionOrSymlink,
        ExcludedRecursiveReparse,
        ExcludedParentReparse,
        ExcludedByDepth,
        ExcludedVirtual,
        ExcludedOffline,
        ExcludedDfsLink
    }

    /// <summary>
    /// Gets all possible operators that can be used for folder name exclusions.
    /// </summary>
    public static IEnumerable<ExclusionOperator> ExclusionOperators => Enum.GetValues<ExclusionOperator>();

    /// <summary>
    /// Gets or sets a value indicating whether this exclusion is currently selected for removal.
    /// </summary>
    public bool Selected { get; set; }


    /// <summary>
    /// Returns a string that represents the current exclusion rule.
    /// </summary>
    /// <returns>A string containing the label and path or name of the exclusion.</returns>
    public override string ToString() => Label;


    /// <summary>
    /// Determines whether the specified object is equal to the current instance.
    /// </summary>
    /// <param name="obj">The object to compare with the current instance.</param>
    /// <returns>
    /// <c>true</c> if the specified object is equal to the current instance; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(object? obj)
    {
        if (obj is null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        // Exact type match: a derived exclusion never equals a base one, even when their fields
        // agree.
        if (obj.GetType() != GetType())
        {
            return false;
        }

        // Routes to the protected overload, which also compares Selected.
        return Equals((Exclusion)obj);
    }


    /// <summary>
    /// Determines whether this exclusion is equal to another based on type, path, and operator.
    /// </summary>
    /// <param name="other">The other exclusion to compare.</param>
    /// <returns><c>true</c> if the exclusions are logically equal; otherwise, <c>false</c>.</returns>
    public bool IsEqualTo(Exclusion other)
    {
        // A logical match that ignores Selected. Paths compare case-insensitively, so "C:\Temp"
        // equals "c:\temp". ExclusionOp is compared for path exclusions too. Expects a non-null
        // other.
        return Type == other.Type
               && string.Equals(PathOrName, other.PathOrName, StringComparison.OrdinalIgnoreCase)
               && ExclusionOp == other.ExclusionOp;
    }


    /// <summary>
    /// Determines whether the current instance is equal to another exclusion instance.
    /// </summary>
    /// <param name="other">The exclusion to compare.</param>
    /// <returns>
    /// <c>true</c> if the exclusions are equal, including the selected state; otherwise, <c>false</c>.
    /// </returns>
    protected bool Equals(Exclusion other)
    {
        // Two rules that differ only in Selected are unequal here but equal under IsEqualTo.
        return IsEqualTo(other)
            && Selected == other.Selected;
    }


    /// <summary>
    /// Returns a hash code for this exclusion instance based on its value.
    /// </summary>
    /// <returns>A hash code suitable for use in hashing algorithms and data structures.</returns>
    public override int GetHashCode()
    {
        // Covers exactly the fields Equals compares, so equal exclusions always hash alike.
        HashCode hashCode = new();
        hashCode.Add(Type);
        // Uses the same case-insensitive comparer as Equals, so "Temp" and "TEMP" give the same
        // hash.
        hashCode.Add(PathOrName, StringComparer.OrdinalIgnoreCase);
        hashCode.Add(ExclusionOp);
        // Selected is part of the hash, so toggling it on an exclusion held as a hash key changes
        // its hash.
        hashCode.Add(Selected);

        return hashCode.ToHashCode();
    }
}
