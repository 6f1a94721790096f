/// <summary>
/// Declares two attributes: MethodLabelAttribute, which can appear many times on one method and
/// holds an optional label and an enabled flag (false by default), and PropertyMarkerAttribute, a
/// marker for properties and parameters.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public sealed class MethodLabelAttribute([GeneralFlag] string? label, bool enabled) : Attribute
{
    public MethodLabelAttribute([GeneralFlag] string? label) : this(label, false)
    {
    }

    [GeneralFlag]
    public string? Label { get; } = label;

    public bool IsEnabled()
    {
        return enabled;
    }
}

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
public sealed class PropertyMarkerAttribute : Attribute;
