/// <summary>
/// Attribute for methods, properties, fields and parameters that holds an optional name, read back
/// through Label; the parameterless constructor leaves it null.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class LabelAttribute2 : Attribute
{
    private readonly string? _name;
    [MarkerAttribute2]
    public string? Label => _name;
    public LabelAttribute2() {
        _name = null;
    }
    public LabelAttribute2([GeneralFlag] string name) {
        _name = name;
    }
}
