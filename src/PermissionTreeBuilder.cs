using PermissionsReporter.Core.Diagnostics;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using Views;

/// <summary>
/// Builds a folder node with its permission children from the snapshot data
/// captured for a resource (PermissionsItem list + owner principal).
///
/// The merge mode setting is honoured here: None -> one child per ACE;
/// otherwise identical entries within the resource are merged, and Shared
/// additionally merges entries whose rights are of a small rights type.
/// </summary>
public sealed class PermissionTreeBuilder
{
	private readonly PermissionsStore _store;
	private readonly PermissionMergeMode _mergeMode;

	public PermissionTreeBuilder(PermissionsStore store, PermissionMergeMode mergeMode = PermissionMergeMode.Shared)
	{
		_store = store;
		_mergeMode = mergeMode;
	}

	/// <summary>
	/// Builds a single folder node from a snapshot. Permission children are merged
	/// according to the configured PermissionMergeMode.
	/// </summary>
	public FolderNode BuildNode(
		FolderNode parent,
		string resourcePath,
		DateTime dateTime,
		FileSystemSecurity security,
		List<PermissionsItem> snapshot,
		int selected)
	{
		FolderNode node = new FolderNode(resourcePath, dateTime, parent)
		{
			State = FolderNode.NodeState.Scanning,
			Selected = selected == 0,
			IsInherited = !security.AreAccessRulesProtected,
			OwnerPrincipal = SharedAccessQuery.GetOwnerPrincipalInfo(resourcePath, security),
		};

		try
		{
			// The node is handed to the store before its children are built, so the store holds it
			// even if building fails.
			_store?.AddRootFolderNode(node);

			if (snapshot.Count > 0)
			{
				List<PermissionsNode> children = BuildMergedChildren(node, snapshot);
				if (children.Count > 0)
				{
					// Alphabetical child order within a resource.
					node.AddPermissionsNodes(children.OrderBy(c => c.DisplayName), null);
				}
			}
		}
		catch (Exception ex) when (ex is not OutOfMemoryException)
		{
			LogError(ex, ResourceStringLoader.GetString(401131055), resourcePath);
		}
		finally
		{
			// Stats are registered even when building failed, and a failure here is swallowed so
			// the node is still returned.
			try { _store?.RegisterFolderStats(node); } catch { /* ignored */ }
		}

		// Expand root nodes so the user sees the children the moment the row appears.
		if (node.IsRoot())
		{
			node.Expanded = true;
		}

		return node;
	}

	// ---------------------------------------------------------------------
	// Merge-mode aware child construction.
	// ---------------------------------------------------------------------

	private List<PermissionsNode> BuildMergedChildren(FolderNode root, List<PermissionsItem> snapshot)
	{
		using TimingScope _ = ScanTiming.Measure(TimingBucket.TreeBuilder);

		List<PermissionsNode> result = new();

		// In None mode no merging happens at all, so duplicate ACEs stay as separate rows.
		if (_mergeMode == PermissionMergeMode.None)
		{
			// One permission row per ACE.
			foreach (PermissionsItem item in snapshot)
			{
				result.Add(new PermissionsNode(root, item.GetPrincipal(), item));
			}
			return result;
		}

		// Walk the snapshot once; an item that matches an existing child is merged
		// into it, otherwise it starts a new child.
		for (int i = 0; i < snapshot.Count; i++)
		{
			PermissionsItem item = snapshot[i];
			// For i == 0 the list is still empty, so the item is added without a lookup.
			if (i == 0 || IsUniqueEntry(result, item))
			{
				result.Add(new PermissionsNode(root, item.GetPrincipal(), item));
			}
		}

		// Shared mode: additional pass across all results to merge permission rows
		// whose rights are of a small rights type and whose apply scopes are compatible.
		if (_mergeMode == PermissionMergeMode.Shared)
		{
			MergeIdenticalTrustees(result);
		}

		return result;
	}

	private static void MergeIdenticalTrustees(List<PermissionsNode> nodes)
	{
		// With fewer than two rows there is nothing to merge.
		if (nodes.Count < 2)
		{
			return;
		}

		List<PermissionsNode> nodesToRemove = new();

		for (int i = 0; i < nodes.Count; i++)
		{
			PermissionsNode node1 = nodes[i];
			// Rows already absorbed are skipped both as anchors and as candidates, so each row is
			// merged at most once.
			if (nodesToRemove.Contains(node1))
			{
				continue;
			}

			for (int j = i + 1; j < nodes.Count; j++)
			{
				PermissionsNode node2 = nodes[j];
				if (nodesToRemove.Contains(node2))
				{
					continue;
				}

				if (AreTrusteeNodesIdentical(node1, node2, out PermissionsNode removeNode, out PermissionsNode stayNode))
				{
					// The surviving row takes the union of both rights, so no granted bit is lost
					// when the other row is dropped.
					stayNode.SetRights(stayNode.GetRights() | removeNode.GetRights());
					nodesToRemove.Add(removeNode);

					// If node1 was consumed, we can't reuse it as an anchor; bail out and let
					// the outer loop pick the next un-removed node.
					if (ReferenceEquals(removeNode, node1))
					{
						break;
					}
				}
			}
		}

		// Removal is deferred until the scan ends so the indices i and j stay valid while
		// iterating.
		foreach (PermissionsNode n in nodesToRemove)
		{
			nodes.Remove(n);
		}
	}

	/// <summary>
	/// Rows match only when inheritance, no-propagate flag, allow/deny and SID are all equal and
	/// both rights values count as small. The row with the narrower apply scope is the one removed,
	/// and only when its rights are contained in the wider row's rights.
	/// With equal scopes, node2 is removed and node1 stays.
	/// </summary>
	private static bool AreTrusteeNodesIdentical(
		PermissionsNode node1,
		PermissionsNode node2,
		out PermissionsNode removeNode,
		out PermissionsNode stayNode)
	{
		removeNode = node1;
		stayNode = node2;

		if (node1.IsInherited != node2.IsInherited ||
			node1.GetNoPropagateInherit() != node2.GetNoPropagateInherit() ||
			node1.Allow != node2.Allow ||
			!Equals(node1.GetSid(), node2.GetSid()))
		{
			return false;
		}

		if (!IsSmallRightsType(node1.GetRights(), node2.GetRights()))
		{
			return false;
		}

		if (node1.GetApplyScope() == node2.GetApplyScope())
		{
			removeNode = node2;
			stayNode = node1;
			return true;
		}

		if (IsLargerRightsType(node1.GetApplyScope(), node2.GetApplyScope()) &&
			(node1.GetRights() & ~node2.GetRights()) == 0)
		{
			removeNode = node1;
			stayNode = node2;
			return true;
		}

		if (IsLargerRightsType(node2.GetApplyScope(), node1.GetApplyScope()) &&
			(node2.GetRights() & ~node1.GetRights()) == 0)
		{
			removeNode = node2;
			stayNode = node1;
			return true;
		}

		return false;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	private static bool IsSmallRightsType(FileSystemRights r1, FileSystemRights r2)
	{
		return IsSmallRightsType(r1) && IsSmallRightsType(r2);
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	private static bool IsSmallRightsType(FileSystemRights r)
	{
		// A rights value is small only when it fully contains none of these composite sets. A
		// value holding just part of a composite still counts as small.
		if ((r & FileSystemRights.FullControl) == FileSystemRights.FullControl)      return false;
		if ((r & FileSystemRights.Modify)      == FileSystemRights.Modify)           return false;
		if ((r & FileSystemRights.ReadAndExecute) == FileSystemRights.ReadAndExecute) return false;
		if ((r & FileSystemRights.Read)        == FileSystemRights.Read)             return false;
		if ((r & FileSystemRights.Write)       == FileSystemRights.Write)            return false;
		if ((r & FileSystemRights.ListDirectory) == FileSystemRights.ListDirectory)  return false;
		return true;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	private static bool IsLargerRightsType(ApplyScope a1, ApplyScope a2)
	{
		// True when a1 is a strict bit-subset of a2. For example, a1 = 0b01 and a2 = 0b11 gives
		// (0b01 & 0b11) == 0b01 with a1 != a2, so a1 lies inside a2. Equal scopes return false.
		return a1 != a2 && (a1 & a2) == a1;
	}

	/// <summary>
	/// Returns true if no child with matching (SID, Allow, IsInherited, NoPropagateInherit, Rights)
	/// exists in the list. A matching child absorbs the item's apply scope instead.
	/// </summary>
	public static bool IsUniqueEntry(List<PermissionsNode> nodes, PermissionsItem item)
	{
		for (int i = 0; i < nodes.Count; i++)
		{
			if (TryMergeMatch(nodes[i], item))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// This has a side effect: on a match it widens the existing row's apply scope by OR, which
	/// folds the item into that row. Rights must be exactly equal, unlike the subset rule used in
	/// Shared mode.
	/// </summary>
	private static bool TryMergeMatch(PermissionsNode node, PermissionsItem item)
	{
		if (node.IsInherited != item.IsInherited ||
			node.GetNoPropagateInherit() != item.GetNoPropagateInherit() ||
			node.GetRights() != item.GetRights())
		{
			return false;
		}

		if ((node.Allow == true && item.Allow == true) || (node.Allow == false && item.Allow == false))
		{
			if (node.GetSid().Equals(item.GetPrincipal().Sid))
			{
				node.SetApplyScope(node.GetApplyScope() | item.GetApplyScope());
				return true;
			}
		}

		return false;
	}

	private static void LogError(Exception ex, string msg, string path)
	{
		LanguageUtils.IgnoreErrors(() => Logger.Instance.AddError(ResourceStringLoader.GetString(401131351) + msg + ResourceStringLoader.GetString(401139255) + ex.GetFullMessage(), path));
	}
}
