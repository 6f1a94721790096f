using System.Runtime.CompilerServices;

/// <summary>
/// Attribute carrying an <see cref="AccessLevel"/> target and a <see cref="ScopeKind"/> mode.
/// </summary>
[AttributeUsage(AttributeTargets.All)]
public sealed class CapabilityAttribute : Attribute
{
    /// <summary>
    /// Parameterless and one-argument constructors default the target to AccessLevel.Nested and the
    /// mode to ScopeKind.Normal.
    /// </summary>
    private readonly AccessLevel target;

    private readonly ScopeKind mode;

    public CapabilityAttribute(AccessLevel target, ScopeKind mode)
    {
        this.target = target;
        this.mode = mode;
    }

    /// <summary>
    /// Both values are fixed at construction; the attribute offers only getters.
    /// </summary>
    public CapabilityAttribute() : this(AccessLevel.Nested, ScopeKind.Normal)
    {
    }

    public CapabilityAttribute(AccessLevel target) : this(target, ScopeKind.Normal)
    {
    }

    public CapabilityAttribute(ScopeKind mode) : this(AccessLevel.Nested, mode)
    {
    }

    /// <summary>
    /// The target given to the attribute.
    /// </summary>
    public AccessLevel GetTarget() => target;

    /// <summary>
    /// The mode given to the attribute.
    /// </summary>
    public ScopeKind GetMode() => mode;
}

/// <summary>
/// Holds a reference to a single access entry node.
/// </summary>
internal sealed class NodeWrapper
{
    private readonly Views.AccessEntry node;

    public NodeWrapper(Views.AccessEntry node)
    {
        this.node = node;
    }

    public Views.AccessEntry GetNode() => node;
}
