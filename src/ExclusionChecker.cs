/*
 * Decides whether a folder met during a scan is skipped, and returns an ExclusionReason saying
 * why. ShouldExclude runs its checks in a fixed order: hidden or system attributes, then the depth
 * limit, then reparse-point rules, then the project's textual exclusion list. The first check that
 * matches decides the result. Every setting is read from the Project of the ScanOperation given to
 * the constructor, and no other state is kept between calls.
 */
using PermissionsReporter.Core;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.NativeMethods;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using static PermissionsReporter.Model.Exclusion;

public sealed class ExclusionChecker
{
    /// <summary>
    /// Non-null once construction succeeds, so no method checks it again.
    /// </summary>
    private readonly ScanOperation Context;

    public ExclusionChecker(ScanOperation context)
    {
        Context = context ?? throw new ArgumentNullException(nameof(context));
    }

    /// <summary>
    /// Depth is compared with a strict greater-than. With MaxFolderDepth 3, a folder at depth 3 is
    /// kept and one at depth 4 is excluded.
    /// </summary>
    public ExclusionReason ShouldExclude(FileFinder finder, string fullPath, string whackedParentPath, int currentDepth)
    {
        if (Context.Project.ExcludeSystemFolders)
        {
            // Either attribute alone is enough to exclude the folder.
            if (finder.IsSystem || finder.IsHidden)
                return ExclusionReason.ExcludedHiddenOrSystemFolder;
        }

        if (Context.Project.MaxFolderDepth.HasValue)
        {
            if (currentDepth > Context.Project.MaxFolderDepth.Value)
                return ExclusionReason.ExcludedByDepth;
        }

        // 2. Rependse Point Logic
        var reparseExclusion = EvaluateReparseExclusions(finder, fullPath, whackedParentPath);
        if (reparseExclusion != ExclusionReason.NotExcluded)
            return reparseExclusion;

        // 3. Textual Exclusions
        return EvaluateTextualExclusions(fullPath);
    }

    /// <summary>
    /// Folders that are not reparse points leave at once. The cheap policy flags are tested before
    /// the link target is read, so a folder they exclude never causes a link read.
    /// </summary>
    private ExclusionReason EvaluateReparseExclusions(FileFinder finder, string fullPath, string whackedParentPath)
    {
        if (!finder.IsReparsePoint)
            return ExclusionReason.NotExcluded;

        if (Context.Project.ExcludeDfsLinks && finder.IsReparseDfs)
            return ExclusionReason.ExcludedDfsLink;

        if (Context.Project.ExcludeVirtual && (finder.IsReparseWci || finder.IsReparseProjFS))
            return ExclusionReason.ExcludedVirtual;

        if (Context.Project.SkipReparsePoints && finder.IsReparseMountPointOrSymLink)
            return ExclusionReason.ExcludedJunctionOrSymlink;

        // Complex recursive check
        try
        {
            // A null target means the link can't be followed here, so the folder is kept.
            LinkTargetInfo linkTarget = NtfsHelper.GetLinkTargetInfo(fullPath);
            if (linkTarget == null)
                return ExclusionReason.NotExcluded;

            // The target is normalized to the same form as the parent path so the comparisons
            // below line up. Both checks ignore case. The first is a substring test: a parent path
            // of C:\data\a\ contains a target of C:\data\, so a link back to an ancestor is
            // excluded as recursive.
            string targetPath = PathCommon.GetWhackedPath(linkTarget.PrintName);

            // Check 1: Does the link point to ourselves or a parent? (Backward Recursion)
            if (PathCommon.GetWhackedPath(whackedParentPath).Contains(targetPath, StringComparison.OrdinalIgnoreCase))
                return ExclusionReason.ExcludedRecursiveReparse;

            // Check 2: Is the parent a link pointing to us? (Forward Recursion)
            if (!string.IsNullOrEmpty(whackedParentPath))
            {
                // The finder is disposed when this block ends.
                using var parentFinder = FileFinder.FromFilePath(whackedParentPath);
                if (parentFinder.IsReparsePoint)
                {
                    LinkTargetInfo parentTarget = NtfsHelper.GetLinkTargetInfo(whackedParentPath);
                    if (parentTarget != null &&
                        PathCommon.GetWhackedPath(parentTarget.PrintName).Equals(targetPath, StringComparison.OrdinalIgnoreCase))
                        return ExclusionReason.ExcludedParentReparse;
                }
            }
        }
        catch (Win32Exception ex) when (ex.NativeErrorCode == 4390)
        {
            // ERROR_NOT_A_REPARSE_POINT
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            // Failures other than the not-a-reparse-point error are logged, and the folder is
            // still scanned. Only OutOfMemoryException propagates.
            LogError(ex, "Reparse check failed", fullPath);
        }

        return ExclusionReason.NotExcluded;
    }

    /// <summary>
    /// Rules are tested in list order, and the first match wins. FolderPath rules compare unwhacked
    /// full paths, and FolderName rules compare only the last path segment. Negated operators
    /// exclude whatever does not match. For example, FolderName with DoesNotBeginWith "src"
    /// excludes every folder whose name doesn't start with "src".
    /// </summary>
    private ExclusionReason EvaluateTextualExclusions(string fullPathOrName)
    {
        foreach (var exclusion in Context.Project.Exclusions)
        {
            // An unknown rule type throws here, and nothing in this class catches it.
            string stringToCompare = exclusion.Type switch
            {
                ExclusionType.FolderPath => PathCommon.GetUnWhackedPath(fullPathOrName),
                ExclusionType.FolderName => Path.GetFileName(fullPathOrName),
                _ => throw new System.ComponentModel.InvalidEnumArgumentException()
            };

            // Path.GetFileName returns an empty string for a path ending in a separator, so a name
            // rule is skipped for such a path rather than matched.
            if (string.IsNullOrEmpty(stringToCompare))
                continue;

            // The 'value' part of the check
            string value = exclusion.Type == ExclusionType.FolderPath
                ? PathCommon.GetUnWhackedPath(exclusion.PathOrName)
                : exclusion.PathOrName;

            // The 'Operator' part of the check
            bool matches = exclusion.ExclusionOp switch
            {
                ExclusionOperator.IsEqualTo => stringToCompare.Equals(value, StringComparison.OrdinalIgnoreCase),
                ExclusionOperator.Contains => stringToCompare.Contains(value, StringComparison.OrdinalIgnoreCase),
                ExclusionOperator.BeginsWith => stringToCompare.StartsWith(value, StringComparison.OrdinalIgnoreCase),
                ExclusionOperator.EndsWith => stringToCompare.EndsWith(value, StringComparison.OrdinalIgnoreCase),

                ExclusionOperator.IsNotEqualTo => !stringToCompare.Equals(value, StringComparison.OrdinalIgnoreCase),
                ExclusionOperator.DoesNotContain => !stringToCompare.Contains(value, StringComparison.OrdinalIgnoreCase),
                ExclusionOperator.DoesNotBeginWith => !stringToCompare.StartsWith(value, StringComparison.OrdinalIgnoreCase),
                ExclusionOperator.DoesNotEndWith => !stringToCompare.EndsWith(value, StringComparison.OrdinalIgnoreCase),

                _ => throw new System.ComponentModel.InvalidEnumArgumentException()
            };

            if (matches)
            {
                return exclusion.Type == ExclusionType.FolderPath
                    ? ExclusionReason.ExcludedByPath
                    : ExclusionReason.ExcludedByName;
            }
        }

        return ExclusionReason.NotExcluded;
    }

    /// <summary>
    /// The logged message is the operation text followed by the exception's full message, with the
    /// folder path passed alongside.
    /// </summary>
    private static void LogError(Exception ex, string operation, string filePath)
        => LanguageUtils.IgnoreErrors(() => Logger.Instance.AddError(operation + " " + ex.GetFullMessage(), filePath));
}
