/// <summary>
/// Holds the kind of a securable object
/// </summary>
public sealed class NodeHolder
{
    private SecurableObjectKind node;

    /// <summary>
    /// Creates the holder with the given kind
    /// </summary>
    /// <param name="node"></param>
    public NodeHolder(SecurableObjectKind node)
    {
        // The constructor goes through SetNode, so any logic added to the setter also applies at
        // creation.
        SetNode(node);
    }

    /// <summary>
    /// Gets the held kind
    /// </summary>
    public SecurableObjectKind GetNode()
    {
        return node;
    }

    /// <summary>
    /// Sets the held kind
    /// </summary>
    /// <param name="value"></param>
    public void SetNode(SecurableObjectKind value)
    {
        // No check is made, so any value of the kind type is stored as given.
        node = value;
    }
}
