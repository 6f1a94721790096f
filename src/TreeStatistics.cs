/*
 * Keeps running counts for a tree of PermissionsNode items: an active count, all and visible
 * nodes, and group members under all nodes and under visible ones. Every field is read and written
 * only through Interlocked, so threads can update counts without a lock, though reading several
 * counts in a row is not one atomic snapshot. Visible totals stay consistent only if
 * AdjustVisibleNode is called whenever a counted node's visibility flips, so that RemoveNode sees
 * the same visibility that was last counted.
 */
using System.Threading;
using Views;

public sealed class TreeStatistics
{
    private long activeCount;
    private long nodeCount;
    private long visibleNodeCount;
    private long memberCount;
    private long visibleMemberCount;

    public TreeStatistics()
    {
    }

    public long GetActiveCount()
    {
        // Interlocked.Read keeps 64-bit reads whole even on 32-bit platforms.
        return Interlocked.Read(in activeCount);
    }

    public long GetNodeCount()
    {
        return Interlocked.Read(in nodeCount);
    }

    public long GetVisibleNodeCount()
    {
        return Interlocked.Read(in visibleNodeCount);
    }

    public long GetMemberCount()
    {
        return Interlocked.Read(in memberCount);
    }

    public long GetVisibleMemberCount()
    {
        return Interlocked.Read(in visibleMemberCount);
    }

    /// <summary>
    /// Nodes plus their group members, e.g. 3 nodes holding 4 and 2 members give 3 + 6 = 9.
    /// </summary>
    public long GetTotalNodeCount()
    {
        return GetNodeCount() + GetMemberCount();
    }

    public long GetVisibleTotalCount()
    {
        return GetVisibleNodeCount() + GetVisibleMemberCount();
    }

    public long GetVisibleNodeTotal()
    {
        return GetVisibleNodeCount();
    }

    /// <summary>
    /// Each field is zeroed separately, so a concurrent reader may see some counters cleared and
    /// others not yet.
    /// </summary>
    internal void Reset()
    {
        Interlocked.Exchange(ref activeCount, 0);
        Interlocked.Exchange(ref nodeCount, 0);
        Interlocked.Exchange(ref visibleNodeCount, 0);
        Interlocked.Exchange(ref memberCount, 0);
        Interlocked.Exchange(ref visibleMemberCount, 0);
    }

    internal void Restore(long activeCount, long nodeCount, long visibleNodeCount, long memberCount, long visibleMemberCount)
    {
        Interlocked.Exchange(ref this.activeCount, activeCount);
        Interlocked.Exchange(ref this.nodeCount, nodeCount);
        Interlocked.Exchange(ref this.visibleNodeCount, visibleNodeCount);
        Interlocked.Exchange(ref this.memberCount, memberCount);
        Interlocked.Exchange(ref this.visibleMemberCount, visibleMemberCount);
    }

    internal void IncrementActiveCount()
    {
        Interlocked.Increment(ref activeCount);
    }

    internal void AdjustActiveCount(bool increment)
    {
        if (increment)
        {
            Interlocked.Increment(ref activeCount);
        }
        else
        {
            Interlocked.Decrement(ref activeCount);
        }
    }

    internal void AddNode(PermissionsNode node)
    {
        // A node without group members adds zero members even if GroupMemberCount holds a value.
        int groupMembers = node.HasGroupMembers ? node.GroupMemberCount : 0;

        Interlocked.Increment(ref nodeCount);
        Interlocked.Add(ref memberCount, groupMembers);

        if (node.IsNodeVisible)
        {
            Interlocked.Increment(ref visibleNodeCount);
            Interlocked.Add(ref visibleMemberCount, groupMembers);
        }
    }

    /// <summary>
    /// Meant for a node already counted by AddNode whose visibility changes; isVisible is the new
    /// state and must differ from the old one, since calling it twice with true counts the node
    /// twice.
    /// </summary>
    internal void AdjustVisibleNode(PermissionsNode node, bool isVisible)
    {
        int groupMembers = node.HasGroupMembers ? node.GroupMemberCount : 0;

        if (isVisible)
        {
            Interlocked.Increment(ref visibleNodeCount);
            Interlocked.Add(ref visibleMemberCount, groupMembers);
        }
        else
        {
            Interlocked.Decrement(ref visibleNodeCount);
            Interlocked.Add(ref visibleMemberCount, -groupMembers);
        }
    }

    /// <summary>
    /// Relies on the node's current IsNodeVisible, which must match what the counts last recorded
    /// for this node.
    /// </summary>
    internal void RemoveNode(PermissionsNode node)
    {
        int groupMembers = node.HasGroupMembers ? node.GroupMemberCount : 0;

        Interlocked.Decrement(ref nodeCount);
        Interlocked.Add(ref memberCount, -groupMembers);

        if (node.IsNodeVisible)
        {
            Interlocked.Decrement(ref visibleNodeCount);
            Interlocked.Add(ref visibleMemberCount, -groupMembers);
        }
    }
}
