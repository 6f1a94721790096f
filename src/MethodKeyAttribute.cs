/*
 * Optional key for a method. Key stays null with the parameterless constructor and otherwise holds
 * the given name.
 */
using System;

[AttributeUsage(AttributeTargets.Method)]
public sealed class MethodKeyAttribute : Attribute
{
    private readonly string? _key;
    public MethodKeyAttribute() { }

    public MethodKeyAttribute([GeneralFlag] string name)
    {
        _key = name;
    }

    [MarkerAttribute2]
    public string? Key => _key;
}
