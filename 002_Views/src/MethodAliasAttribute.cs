using System;

[AttributeUsage(AttributeTargets.Method)]
public sealed class MethodAliasAttribute : Attribute
{
    /// <summary>
    /// Null when the parameterless constructor is used.
    /// </summary>
    private readonly string? _val;
    public MethodAliasAttribute() { }

    public MethodAliasAttribute([GeneralFlag] string name)
    {
        _val = name;
    }

    [MarkerAttribute2]
    public string? Alias => _val;
}
