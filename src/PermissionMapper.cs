/*
 * Translates Windows file-system access rules into what the reporter shows: an apply scope from a
 * rule's inheritance and propagation flags, basic permissions and a risk level from its rights
 * mask, and brushes and localized labels for display. ClassifyRights and GetBasicPermissions walk
 * the mask the same way. They peel off Modify, Write, ReadAndExecute and Read in turn and treat
 * any leftover bits other than Synchronize as special. GetRiskLevel and GetScopedRightsBrush then
 * rank the resulting flags. The lookup tables are frozen dictionaries built once at type
 * initialization, and the brush methods read the global color setting and the theme's dark flag on
 * every call.
 */
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Windows.Media;
using PermissionsReporter.Core;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;
using Telerik.Windows.Controls;
using Views;

public static class PermissionMapper {
	/// <summary>
	/// Risk ranking returned by GetRiskLevel; GetRiskDescription passes these values to
	/// EnumHelper.GetEnumDescription to get display text.
	/// </summary>
	public enum PermissionRiskLevel {
		[LocalizedDescription(nameof(EnumStrings.PermissionRiskLevelHigh), typeof(EnumStrings))]
		High,
		[LocalizedDescription(nameof(EnumStrings.PermissionRiskLevelMedium), typeof(EnumStrings))]
		Medium,
		[LocalizedDescription(nameof(EnumStrings.PermissionRiskLevelSpecial), typeof(EnumStrings))]
		Special,
		[LocalizedDescription(nameof(EnumStrings.PermissionRiskLevelLow), typeof(EnumStrings))]
		Low
	}

	/// <summary>
	/// Result of ClassifyRights; several fields can be true at once, for example Write together
	/// with Read, and ClassifyRights leaves at least one of them set.
	/// </summary>
	public struct PermissionFlags {
		public bool IsFullControl;
		public bool IsModify;
		public bool IsReadAndExecute;
		public bool IsRead;
		public bool IsListFolder;
		public bool IsWrite;
		public bool IsSpecial;
	}

	/// <summary>
	/// Every BasicPermissionType value, in the enum's declaration order; the two lists below filter
	/// it and keep that order.
	/// </summary>
	private static readonly List<BasicPermissionType> s_BasicPermissionTypeValues = [.. Enum.GetValues<BasicPermissionType>()];
	/// <summary>
	/// Returned as is by GetBasicPermissions for full control, so every such call gets this same
	/// list instance and callers must not modify it.
	/// </summary>
	private static readonly List<BasicPermissionType> s_stringBasicPermissionTypeValues = [.. s_BasicPermissionTypeValues.Where(e => e != BasicPermissionType.Special)];
	/// <summary>
	/// The single permissions implied by Modify; FullControl and Special are left out, and
	/// GetBasicPermissions copies this list before adding to it.
	/// </summary>
	private static readonly List<BasicPermissionType> s_allSingleBox = [.. s_BasicPermissionTypeValues.Where(e => e != BasicPermissionType.FullControl && e != BasicPermissionType.Special)];

#pragma warning disable IDE0301
	/// <summary>
	/// Built only over PermissionsItem.ApplyScopes; the text is computed once at type
	/// initialization and not rebuilt later.
	/// </summary>
	public static readonly FrozenDictionary<ApplyScope, string> ScopeDescriptions = PermissionsItem.ApplyScopes.ToDictionary(
		e => e,
		e => EnumHelper.GetEnumDescription(e)).ToFrozenDictionary();

	/// <summary>
	/// Same keys as ScopeDescriptions, with each description wrapped in the no-propagate format
	/// string.
	/// </summary>
	public static readonly FrozenDictionary<ApplyScope, string> ScopeDescriptionsNoPropagate = PermissionsItem.ApplyScopes.ToDictionary(
		e => e,
		e => string.Format(CultureInfo.CurrentCulture, EnumStrings.ApplyScopeNoPropagateFormat, EnumHelper.GetEnumDescription(e))).ToFrozenDictionary();

	/// <summary>
	/// Keys are single rights, and GetRightsLabel looks them up exactly, so a combined mask such as
	/// ReadAttributes | ReadPermissions finds no entry here.
	/// </summary>
	public static readonly FrozenDictionary<FileSystemRights, (string, string)> RightsLabels = new Dictionary<FileSystemRights, (string, string)>() {
		{ FileSystemRights.FullControl, (CommonStrings.FileSystemRightsFullControlValue, PermissionsItemStrings.BasicPermissionsLabelValue) },
		{ FileSystemRights.ExecuteFile, (CommonStrings.FileSystemRightsExecuteFileValue, CommonStrings.FileSystemRightsExecuteFileValue) },
		{ FileSystemRights.ListDirectory, (CommonStrings.FileSystemRightsListDirectoryValue, CommonStrings.FileSystemRightsListDirectoryValue) },
		{ FileSystemRights.ReadAttributes, (CommonStrings.FileSystemRightsReadAttributesValue, CommonStrings.FileSystemRightsReadAttributesValue2) },
		{ FileSystemRights.ReadExtendedAttributes, (CommonStrings.FileSystemRightsReadExtendedAttributes3Value, CommonStrings.FileSystemRightsReadExtendedAttributesValue) },
		{ FileSystemRights.CreateFiles, (CommonStrings.FileSystemRightsCreateFilesValue, CommonStrings.FileSystemRightsCreateFilesValue) },
		{ FileSystemRights.AppendData, (CommonStrings.FileSystemRightsAppendDataValue, CommonStrings.FileSystemRightsAppendDataValue2) },
		{ FileSystemRights.WriteAttributes, (CommonStrings.FileSystemRightsWriteAttributes1Value, CommonStrings.FileSystemRightsWriteAttributes2Value) },
		{ FileSystemRights.WriteExtendedAttributes, (CommonStrings.FileSystemRightsWriteExtendedAttributes1Value, CommonStrings.FileSystemRightsWriteExtendedAttributes2Value) },
		{ FileSystemRights.DeleteSubdirectoriesAndFiles, (CommonStrings.FileSystemRightsDeleteSubdirectoriesAndFilesValue, CommonStrings.FileSystemRightsChildrenDeleteValue) },
		{ FileSystemRights.Delete, (CommonStrings.FileSystemRightsDeleteValue, CommonStrings.FileSystemRightsSelfDeleteValue) },
		{ FileSystemRights.ReadPermissions, (CommonStrings.FileSystemRightsReadPermissions, CommonStrings.FileSystemRightsReadPermissions) },
		{ FileSystemRights.ChangePermissions, (CommonStrings.FileSystemRightsChangePermissionsValue, CommonStrings.FileSystemRightsChangePermissionsValue2) },
		{ FileSystemRights.TakeOwnership, (CommonStrings.FileSystemRightsTakeOwnershipValue, CommonStrings.FileSystemRightsTakeOwnershipValue2) }
	}.ToFrozenDictionary();

	/// <summary>
	/// Item1 is the label that GetBasicPermissionsDescription joins; every BasicPermissionType used
	/// by GetBasicPermissions has an entry.
	/// </summary>
	public static readonly FrozenDictionary<BasicPermissionType, (string, string)> BasicPermissionLabels = new Dictionary<BasicPermissionType, (string, string)>() {
		{ BasicPermissionType.FullControl, (CommonStrings.FileSystemRightsFullControlValue, PermissionsItemStrings.BasicPermissionsLabelValue) },
		{ BasicPermissionType.Modify, (CommonStrings.FileSystemRightsModifyValue2, CommonStrings.FileSystemRightsModifyValue1) },
		{ BasicPermissionType.ReadAndExecute, (CommonStrings.FileSystemRightsReadAndExecuteValue, CommonStrings.FileSystemRightsCommonRead) },
		{ BasicPermissionType.Read, (CommonStrings.FileSystemRightsReadValue, CommonStrings.FileSystemRightsReadValue) },
		{ BasicPermissionType.Write, (CommonStrings.FileSystemRightsWriteValue, CommonStrings.FileSystemRightsWriteValue) },
		{ BasicPermissionType.ListFolder, (CommonStrings.FileSystemRightsListFolderValue, CommonStrings.FileSystemRightsListFolderValue2) },
		{ BasicPermissionType.Special, (CommonStrings.FileSystemRightsSpecialValue, CommonStrings.FileSystemRightsSpecialValue2) }
	}.ToFrozenDictionary();

	/// <summary>
	/// Special has no entry because it is not one fixed mask; ListFolder maps to ListDirectory.
	/// </summary>
	public static readonly FrozenDictionary<BasicPermissionType, FileSystemRights> BasicPermissionRights = new Dictionary<BasicPermissionType, FileSystemRights>() {
		{ BasicPermissionType.FullControl, FileSystemRights.FullControl },
		{ BasicPermissionType.Modify, FileSystemRights.Modify },
		{ BasicPermissionType.ReadAndExecute, FileSystemRights.ReadAndExecute },
		{ BasicPermissionType.ListFolder, FileSystemRights.ListDirectory },
		{ BasicPermissionType.Read, FileSystemRights.Read },
		{ BasicPermissionType.Write, FileSystemRights.Write }
	}.ToFrozenDictionary();
#pragma warning restore IDE0301

	/// <summary>
	/// Rights missing from RightsLabels, including any combination of several rights, give a pair
	/// of empty strings.
	/// </summary>
	public static (string, string) GetRightsLabel(FileSystemRights e) => RightsLabels.GetValueOrDefault(e, (string.Empty, string.Empty));

	/// <summary>
	/// Colors by the scope-aware flags from ClassifyRights, so the same mask can get a different
	/// brush under a different scope.
	/// </summary>
	public static SolidColorBrush GetScopedRightsBrush(FileSystemRights e, ApplyScope applyScope) {
		if (!GlobalSettings.Instance.ApplyPermissionsColors) return ThemeBrushes.GetInstance().TransparentBrush;
		PermissionFlags permissionRisk = ClassifyRights(e, applyScope);

		// The order of checks matters: Special is tested before Write, so Write plus unmatched
		// bits gets the special brush. Modify and Write share one brush.
		if (permissionRisk.IsFullControl) return ThemeSettings.Instance.IsDark ? ThemeBrushes.GetInstance().ResourceBrush5 : ThemeBrushes.GetInstance().ResourceBrush9;
		else if (permissionRisk.IsModify) {
			return ThemeSettings.Instance.IsDark ? ThemeBrushes.GetInstance().ResourceBrush7 : ThemeBrushes.GetInstance().ResourceBrush11;
		} else if (permissionRisk.IsSpecial)
			return ThemeSettings.Instance.IsDark ? ThemeBrushes.GetInstance().ResourceBrush6 : ThemeBrushes.GetInstance().ResourceBrush10;
		else if (permissionRisk.IsWrite) {
			return ThemeSettings.Instance.IsDark ? ThemeBrushes.GetInstance().ResourceBrush7 : ThemeBrushes.GetInstance().ResourceBrush11;
		} else if (permissionRisk.IsListFolder || permissionRisk.IsRead || permissionRisk.IsReadAndExecute) {
			return ThemeSettings.Instance.IsDark ? ThemeBrushes.GetInstance().ResourceBrush8 : ThemeBrushes.GetInstance().ResourceBrush12;
		} else {
			return ThemeSettings.Instance.IsDark ? ThemeBrushes.GetInstance().ResourceBrush6 : ThemeBrushes.GetInstance().ResourceBrush10;
		}
	}

	/// <summary>
	/// Picks black or white by the darkness of color e, so the brush contrasts with it; a
	/// transparent color instead gets a new brush in the palette's primary foreground color.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static SolidColorBrush GetBrushForColor(Color e) => e == Colors.Transparent
		? new SolidColorBrush(Windows11Palette.Palette.PrimaryForegroundColor)
		: ContrastHelper.IsDark(e) ? ThemeBrushes.GetInstance().WhiteBrush : ThemeBrushes.GetInstance().BlackBrush;

	/// <summary>
	/// Unlike GetScopedRightsBrush, this tests raw bit containment with no scope and no special
	/// case. A mask that contains none of the tested sets, such as ExecuteFile alone, falls to the
	/// last brush.
	/// </summary>
	public static SolidColorBrush GetRightsBrush(FileSystemRights e) {
		if (!GlobalSettings.Instance.ApplyPermissionsColors) return ThemeBrushes.GetInstance().TransparentBrush;

		if ((e & FileSystemRights.FullControl) == FileSystemRights.FullControl) {
			return ThemeSettings.Instance.IsDark ? ThemeBrushes.GetInstance().ResourceBrush5 : ThemeBrushes.GetInstance().ResourceBrush9;
		}
		else if ((e & FileSystemRights.Modify) == FileSystemRights.Modify) {
			return ThemeSettings.Instance.IsDark ? ThemeBrushes.GetInstance().ResourceBrush7 : ThemeBrushes.GetInstance().ResourceBrush11;
		} else if ((e & FileSystemRights.Write) == FileSystemRights.Write) {
			return ThemeSettings.Instance.IsDark ? ThemeBrushes.GetInstance().ResourceBrush7 : ThemeBrushes.GetInstance().ResourceBrush11;
		} else if ((e & FileSystemRights.ReadAndExecute) == FileSystemRights.ReadAndExecute || (e & FileSystemRights.Read) == FileSystemRights.Read || (e & FileSystemRights.ListDirectory) == FileSystemRights.ListDirectory) {
			return ThemeSettings.Instance.IsDark ? ThemeBrushes.GetInstance().ResourceBrush8 : ThemeBrushes.GetInstance().ResourceBrush12;
		} else {
			return ThemeSettings.Instance.IsDark ? ThemeBrushes.GetInstance().ResourceBrush6 : ThemeBrushes.GetInstance().ResourceBrush10;
		}
	}

	/// <summary>
	/// ReadAndExecute and Read both map to the Read label. Any other mask falls back to the enum's
	/// own ToString text.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static string GetBasicRightsName(FileSystemRights e) {
		if ((e & FileSystemRights.FullControl) == FileSystemRights.FullControl) {
			return CommonStrings.FileSystemRightsFullControlValue;
		} else if ((e & FileSystemRights.Modify) == FileSystemRights.Modify) {
			return CommonStrings.FileSystemRightsModifyValue;
		} else if ((e & FileSystemRights.ReadAndExecute) == FileSystemRights.ReadAndExecute || (e & FileSystemRights.Read) == FileSystemRights.Read) {
			return CommonStrings.FileSystemRightsReadValue;
		} else {
			return e.ToString();
		}
	}

	/// <summary>
	/// Returns a mask limited to the low 24 bits after adding mapped rights. An exact FullControl
	/// value is returned unchanged before any of that.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static FileSystemRights GetNormalizedRights(FileSystemAccessRule access) {
		FileSystemRights fileSystemRights = access.FileSystemRights;
		if (fileSystemRights == FileSystemRights.FullControl) {
			return FileSystemRights.FullControl;
		}
		// ORs in the rights the helper maps from this value, keeping the bits already present.
		fileSystemRights |= FileSystemRightsHelper.MapGenericRightsToFileSystemRights(fileSystemRights);
		// The shift left drops bits 24 to 31. The arithmetic shift right then fills them with
		// copies of bit 23, so they end up zero whenever bit 23 is zero.
		fileSystemRights = (FileSystemRights)((int)fileSystemRights << 8);
		fileSystemRights = (FileSystemRights)((int)fileSystemRights >> 8);
		return fileSystemRights;
	}

	/// <summary>
	/// Packs the inheritance flags into the high 16 bits and the propagation flags into the low
	/// bits, then matches the result. Example: ContainerInherit | ObjectInherit (3) with
	/// InheritOnly (2) gives 3 &lt;&lt; 16 | 2 = 196610, which is SubFoldersAndFilesOnly.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveOptimization)]
	public static ApplyScope GetApplyScope(AuthorizationRule access) {
		InheritanceFlags _inheritanceFlags = access.InheritanceFlags;
		// NoPropagateInherit is masked out so it never changes the scope; HasNoPropagateInherit
		// reports it separately.
		PropagationFlags _propagationFlags = access.PropagationFlags & ~PropagationFlags.NoPropagateInherit;

		uint key = ((uint)_inheritanceFlags << 16) | (uint)_propagationFlags;

		// Any key not listed, including every rule with no inheritance flags, maps to
		// ThisFolderOnly.
		return key switch {
			196610 => ApplyScope.SubFoldersAndFilesOnly,
			196608 => ApplyScope.ThisFolderSubFoldersAndFiles,
			65538 => ApplyScope.SubFoldersOnly,
			65536 => ApplyScope.ThisFolderAndSubFolders,
			131074 => ApplyScope.FilesOnly,
			131072 => ApplyScope.ThisFolderAndFiles,
			_ => ApplyScope.ThisFolderOnly
		};
	}

	/// <summary>
	/// True only for an inheriting rule with NoPropagateInherit set; a rule with no inheritance
	/// flags gives false whatever its propagation flags are.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool HasNoPropagateInherit(AuthorizationRule access) => access.InheritanceFlags != 0 &&
		(access.PropagationFlags & PropagationFlags.NoPropagateInherit) != 0;

	/// <summary>
	/// Scopes missing from the chosen table give CommonStrings.Unknown.
	/// </summary>
	public static string GetScopeDescription(ApplyScope scope, bool noPropagateInherit) =>
		(noPropagateInherit ? ScopeDescriptionsNoPropagate : ScopeDescriptions).GetValueOrDefault(scope, CommonStrings.Unknown);

	/// <summary>
	/// Full control ranks high, and Modify or Write rank medium even when special bits are also
	/// present. A read-only set such as ListFolder ranks low, and the rest rank special.
	/// </summary>
	public static PermissionRiskLevel GetRiskLevel(FileSystemRights fileSystemRights, ApplyScope applyScope) {
		PermissionFlags perm = ClassifyRights(fileSystemRights, applyScope);

		if (perm.IsFullControl) return PermissionRiskLevel.High;
		if (perm.IsModify || perm.IsWrite) return PermissionRiskLevel.Medium;
		if (perm.IsSpecial) return PermissionRiskLevel.Special;
		if (perm.IsListFolder || perm.IsRead || perm.IsReadAndExecute) return PermissionRiskLevel.Low;
		return PermissionRiskLevel.Special;
	}

	public static string GetRiskDescription(FileSystemRights fileSystemRights, ApplyScope applyScope) =>
		EnumHelper.GetEnumDescription(GetRiskLevel(fileSystemRights, applyScope));

	/// <summary>
	/// Each known set is cleared with XOR only after a test shows all of its bits are present, so
	/// XOR removes exactly those bits. Since Read is a subset of ReadAndExecute, clearing
	/// ReadAndExecute also stops the Read test from matching.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveOptimization)]
	public static PermissionFlags ClassifyRights(FileSystemRights right, ApplyScope applyScope) {
		PermissionFlags perm = default;

		if ((right & FileSystemRights.FullControl) == FileSystemRights.FullControl) {
			perm.IsFullControl = true;
			return perm;
		}
		// Modify covers Write and ReadAndExecute, so this returns before those tests. Example:
		// Modify | Synchronize leaves Synchronize after the XOR, so only IsModify is set.
		if ((right & FileSystemRights.Modify) == FileSystemRights.Modify) {
			perm.IsModify = true;
			right ^= FileSystemRights.Modify;
			switch (right) {
				case 0:
				case FileSystemRights.Synchronize:
					break;
				default:
					perm.IsSpecial = true;
					break;
			}
			return perm;
		}

		if ((right & FileSystemRights.Write) == FileSystemRights.Write) {
			perm.IsWrite = true;
			right ^= FileSystemRights.Write;
		}

		// The meaning of ReadAndExecute depends on scope. Example: ReadAndExecute | Synchronize on
		// ThisFolderSubFoldersAndFiles sets ListFolder, Read and ReadAndExecute, and the leftover
		// Synchronize adds nothing.
		if ((right & FileSystemRights.ReadAndExecute) == FileSystemRights.ReadAndExecute) {
			switch (applyScope) {
				case ApplyScope.ThisFolderAndSubFolders:
					perm.IsListFolder = true;
					break;
				case ApplyScope.ThisFolderSubFoldersAndFiles:
					perm.IsListFolder = true;
					perm.IsRead = true;
					perm.IsReadAndExecute = true;
					break;
				// Any other scope marks the rights special and returns at once; IsWrite may
				// already be set by then.
				default:
					perm.IsSpecial = true;
					return perm;
			}
			right ^= FileSystemRights.ReadAndExecute;
		}

		if ((right & FileSystemRights.Read) == FileSystemRights.Read) {
			perm.IsRead = true;
			right ^= FileSystemRights.Read;
		}

		// Bits left over after removing the known sets, other than a lone Synchronize, make the
		// rights special. Example: Read | DeleteSubdirectoriesAndFiles.
		switch (right) {
			case 0:
			case FileSystemRights.Synchronize:
				break;
			default:
				perm.IsSpecial = true;
				break;
		}

		// Covers a mask of 0 or Synchronize alone, which matches nothing above.
		if (!(perm.IsFullControl || perm.IsModify || perm.IsReadAndExecute || perm.IsRead || perm.IsListFolder || perm.IsWrite || perm.IsSpecial)) {
			perm.IsSpecial = true;
		}

		return perm;
	}

	/// <summary>
	/// Unknown enum values give false.
	/// </summary>
	public static bool IsBasicPermissionSet(PermissionFlags risk, BasicPermissionType t) => t switch {
		BasicPermissionType.FullControl => risk.IsFullControl,
		BasicPermissionType.Modify => risk.IsModify,
		BasicPermissionType.ReadAndExecute => risk.IsReadAndExecute,
		BasicPermissionType.Read => risk.IsRead,
		BasicPermissionType.ListFolder => risk.IsListFolder,
		BasicPermissionType.Write => risk.IsWrite,
		BasicPermissionType.Special => risk.IsSpecial,
		_ => false,
	};

	/// <summary>
	/// The labels of the basic permissions that GetBasicPermissions lists for these rights, in the
	/// same order, joined with ", ".
	/// </summary>
	public static string GetBasicPermissionsDescription(FileSystemRights right, ApplyScope applyScope) =>
		string.Join(", ", GetBasicPermissions(right, applyScope).Select(e => BasicPermissionLabels.GetValueOrDefault(e, (string.Empty, string.Empty)).Item1));

	/// <summary>
	/// Follows the same steps as ClassifyRights but returns the matching permission types in the
	/// order they were found. Full control lists every type except Special.
	/// </summary>
	public static List<BasicPermissionType> GetBasicPermissions(FileSystemRights right, ApplyScope applyScope) {
		if ((right & FileSystemRights.FullControl) == FileSystemRights.FullControl) {
			return s_stringBasicPermissionTypeValues;
		}
		List<BasicPermissionType> basicPermissions = [];
		if ((right & FileSystemRights.Modify) == FileSystemRights.Modify) {
			basicPermissions.AddRange(s_allSingleBox);
			right ^= FileSystemRights.Modify;
			switch (right) {
				case 0:
				case FileSystemRights.Synchronize:
					break;
				default:
					basicPermissions.Add(BasicPermissionType.Special);
					break;
			}
			return basicPermissions;
		}

		if ((right & FileSystemRights.Write) == FileSystemRights.Write) {
			basicPermissions.Add(BasicPermissionType.Write);
			right ^= FileSystemRights.Write;
		}

		if ((right & FileSystemRights.ReadAndExecute) == FileSystemRights.ReadAndExecute) {
			switch (applyScope) {
				case ApplyScope.ThisFolderAndSubFolders:
					basicPermissions.Add(BasicPermissionType.ListFolder);
					break;
				case ApplyScope.ThisFolderSubFoldersAndFiles:
					basicPermissions.Add(BasicPermissionType.ListFolder);
					basicPermissions.Add(BasicPermissionType.Read);
					basicPermissions.Add(BasicPermissionType.ReadAndExecute);
					break;
				default:
					basicPermissions.Add(BasicPermissionType.Special);
					return basicPermissions;
			}
			right ^= FileSystemRights.ReadAndExecute;
		}

		if ((right & FileSystemRights.Read) == FileSystemRights.Read) {
			basicPermissions.Add(BasicPermissionType.Read);
			right ^= FileSystemRights.Read;
		}

		// Unlike ClassifyRights, a clean remainder adds Special only when nothing else was found.
		// A mask of 0 or Synchronize alone gives a list holding just Special.
		switch (right) {
			case 0:
			case FileSystemRights.Synchronize:
				if (basicPermissions.Count == 0) basicPermissions.Add(BasicPermissionType.Special);
				break;
			default:
				basicPermissions.Add(BasicPermissionType.Special);
				break;
		}
		return basicPermissions;
	}
}
