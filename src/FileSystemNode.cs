using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Utility;
using Views;

public abstract class FileSystemNode
{
    [Flags]
    public enum Switches : byte
    {
        None = 0,
        /// <summary>
        /// Each flag takes one bit, so all seven fit in the byte backing type.
        /// </summary>
        Expanded = 0b0001,
        Selected = 0b0010,
        Inherited = 0b0100,
        AnyPermissionsNodesVisibleRecursive = 0b1000,
        IsFlagged = 0b10000,
        AllPermissionsExcluded = 0b100000,
        Registered = 0b1000000,
    }

    protected SecurityPrincipalInfo principalInfo = default!;

    private Switches _Switches;
    // _Name is stored interned in the StringCache.FullPaths pool, so nodes with the same
    // name share one string instance.
    private string _Name = string.Empty;

    private long _Modified;

    public string Name
    {
        get => _Name;
        set => _Name = StringCache.GetInstance(StringCacheCategory.FullPaths).Intern(value);
    }

    public FolderNode? Parent { get; set; }

    public DateTime? Modified
    {
        // Zero ticks means "no value", so a date of exactly DateTime.MinValue reads back as null.
        get => _Modified != 0L ? new DateTime(_Modified) : null;
        set => _Modified = value?.Ticks ?? 0L;
    }

    public bool IsRoot()
    {
        return Parent is null;
    }

    public int Depth => CountAncestors();
    public string DisplayName => IsRoot() ? PathCommon.GetWhackedPath(FullPath) : Name;

    /// <summary>
    /// Gets the full path for this node.
    ///
    /// The length is measured first by walking up the parent chain; the path is then
    /// written into a single string allocation. Safe to call from multiple threads.
    /// </summary>
    public string FullPath
    {
        get
        {
            if (Parent is null)
            {
                return Name;
            }

            // Counts each name plus one separator per parent link. For root "C:" with child "A"
            // the length is 2 + 1 + 1 = 4, giving "C:" + separator + "A".
            var length = 0;
            FileSystemNode? ancestor = this;
            while (ancestor != null)
            {
                length += ancestor.Name.Length;
                ancestor = ancestor.Parent;
                if (ancestor != null)
                {
                    length++;
                }
            }

            return string.Create(length, this, static (span, node) =>
            {
                // Parent-first order: parent name, then separator, then child name.
                FileSystemNode? current = node;
                // Filled from the end backwards, so the root name ends up at offset zero.
                var position = span.Length;
                var separator = PathConstants.DirectorySeparatorChar;
                while (current != null)
                {
                    var currentName = current.Name;
                    position -= currentName.Length;
                    currentName.AsSpan().CopyTo(span[position..]);
                    current = current.Parent;
                    if (current != null)
                    {
                        position--;
                        span[position] = separator;
                    }
                }
            });
        }
    }

    public string JoinSegments()
    {
        // Root first, because reverse is true.
        return string.Join(ResourceStringLoader.GetString(401142221), GetPath(true));
    }

    public int CountAncestors()
    {
        var depth = 0;
        var current = Parent;
        while (current != null)
        {
            depth++;
            current = current.Parent;
        }
        return depth;
    }

    /// <summary>
    /// Yields the names of this node and its ancestors. With <paramref name="reverse"/> set
    /// the root comes first and this node last; otherwise this node comes first.
    /// Used by <see cref="JoinSegments"/>.
    /// </summary>
    private IEnumerable<ReadOnlyMemory<char>> GetPath(bool reverse)
    {
        if (reverse)
        {
            // The stack reverses the upward walk so the root is yielded first.
            var components = new Stack<ReadOnlyMemory<char>>();
            for (FileSystemNode? node = this; node != null; node = node.Parent)
            {
                components.Push(node.Name.AsMemory());
            }
            while (components.Count > 0)
            {
                yield return components.Pop();
            }
        }
        else
        {
            for (FileSystemNode? node = this; node != null; node = node.Parent)
            {
                yield return node.Name.AsMemory();
            }
        }
    }

    public bool HasSwitch(Switches value)
    {
        // True only when every bit in value is set; with None it is always true.
        return (_Switches & value) == value;
    }

    public void SetSwitch(Switches value, bool enabled)
    {
        if (enabled)
        {
            _Switches |= value;
            return;
        }

        _Switches &= ~value;
    }
}
