using PermissionsReporter.Core.NativeMethods;

namespace PermissionsReporter.Core.FileSystem;

/// <summary>
/// Target of a mount point (junction) as stored in its reparse point.
/// </summary>
public class LinkTargetInfo
{
    public LinkTargetInfo(string substituteName, string printName)
    {
        SubstituteName = substituteName;
        PrintName = printName;
    }

    /// <summary>
    /// The target in NT form, for example \??\C:\Target.
    /// </summary>
    public string SubstituteName { get; }

    /// <summary>
    /// The target as shown to users.
    /// </summary>
    public string PrintName { get; }
}

/// <summary>
/// Target of a symbolic link; Flags tells whether the target is relative.
/// </summary>
public class SymbolicLinkTargetInfo : LinkTargetInfo
{
    public SymbolicLinkTargetInfo(string substituteName, string printName, SymbolicLinkFlags flags)
        : base(substituteName, printName)
    {
        Flags = flags;
    }

    public SymbolicLinkFlags Flags { get; }
}
