/*
 * Flag enum for where a permission applies: this folder, its subfolders, its files, or
 * combinations of them, with localized display text taken from EnumStrings.
 */
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Strings;
using System;

namespace PermissionsReporter.Model;

/// <summary>
/// Combined members are the OR of the single bits, e.g. 7 = 1|2|4, 3 = 1|2, 5 = 1|4, 6 = 2|4, so
/// every value fits in a byte.
/// </summary>
[Flags]
public enum ApplyScope : byte
{
    [LocalizedDescription(nameof(EnumStrings.ApplyScopeThisFolderOnly), typeof(EnumStrings))]
    ThisFolderOnly = 1,
    [LocalizedDescription(nameof(EnumStrings.ApplyScopeSubFoldersOnly), typeof(EnumStrings))]
    SubFoldersOnly = 2,
    [LocalizedDescription(nameof(EnumStrings.ApplyScopeFilesOnly), typeof(EnumStrings))]
    FilesOnly = 4,
    [LocalizedDescription(nameof(EnumStrings.ApplyScopeThisFolderSubFoldersAndFiles), typeof(EnumStrings))]
    ThisFolderSubFoldersAndFiles = 7,
    [LocalizedDescription(nameof(EnumStrings.ApplyScopeThisFolderAndSubFolders), typeof(EnumStrings))]
    ThisFolderAndSubFolders = 3,
    [LocalizedDescription(nameof(EnumStrings.ApplyScopeThisFolderAndFiles), typeof(EnumStrings))]
    ThisFolderAndFiles = 5,
    [LocalizedDescription(nameof(EnumStrings.ApplyScopeSubFoldersAndFilesOnly), typeof(EnumStrings))]
    SubFoldersAndFilesOnly = 6
}
