/*
 * Optional alias for a method. The parameterless constructor leaves Alias null, and the other
 * constructor sets it to the given name.
 */
using System;

[AttributeUsage(AttributeTargets.Method)]
public sealed class MethodAliasAttribute : Attribute
{
    private readonly string? _alias;
    public MethodAliasAttribute() { }

    public MethodAliasAttribute([GeneralFlag] string name)
    {
        _alias = name;
    }

    [MarkerAttribute2]
    public string? Alias => _alias;
}
