/*
 * Decides whether a folder or anything beneath it shows a permission, reading each child's stored
 * recursive flag rather than descending further.
 */
namespace Views;

public sealed partial class FolderNode
{
	public bool ComputeAnyPermissionsVisible()
	{
		if (HasPermissionsNodes)
		{
			lock (PermissionsNodes)
			{
				if (AnyImmediatePermissionsVisible)
				{
					return true;
				}
			}
		}

		// An excluded folder counts as visible only when GetFilterAndOr returns false.
		if (AllPermissionsExcluded && !ReportContext.GetCurrent().GetFilterAndOr())
		{
			// note that a folder that is excluded still gets visibility
			return true;
		}

		if (!HasFolderNodes)
		{
			return false;
		}

		lock (ChildFolderNodes)
		{
			for (int i = 0; i < ChildFolderNodes.Count; i++)
			{
				if (ChildFolderNodes[i].AnyPermissionsNodesVisibleRecursive)
				{
					return true;
				}
			}

			return false;
		}
	}
}
