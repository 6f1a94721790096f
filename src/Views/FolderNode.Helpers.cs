/*
 * Declares the states of a folder scan, each linked to a localized description through its
 * attribute.
 */
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Strings;

namespace Views;

public sealed partial class FolderNode
{
	/// <summary>
	/// Complete has value 0, so a new node's _state starts as Complete; the State setter treats
	/// Scanning apart from the others.
	/// </summary>
	public enum NodeState : byte
	{
		[LocalizedDescription(nameof(EnumStrings.NodeStateComplete), typeof(EnumStrings))]
		Complete,

		[LocalizedDescription(nameof(EnumStrings.NodeStateScanning), typeof(EnumStrings))]
		Scanning,

		[LocalizedDescription(nameof(EnumStrings.NodeStateError), typeof(EnumStrings))]
		Error,

		[LocalizedDescription(nameof(EnumStrings.NodeStateCanceled), typeof(EnumStrings))]
		Canceled,

		[LocalizedDescription(nameof(EnumStrings.NodeStateExcluded), typeof(EnumStrings))]
		Excluded,
	}
}
