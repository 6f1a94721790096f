/*
 * Holds one name string and may be applied several times to a property, field or parameter. The
 * name is fixed at construction.
 */
using System;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = true)]
public sealed class LookupNameAttribute : Attribute
{
    private readonly string _name;
    public LookupNameAttribute([GeneralFlag] string name)
    {
        _name = name;
    }

    [GeneralFlag]
    public string Name => _name;
}
