using System;

/// <summary>
/// Can also be placed on the assembly, and repeated.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
public sealed class ValueNameAttribute : Attribute
{
    private readonly string _val;

    public ValueNameAttribute([GeneralFlag] string name)
    {
        _val = name;
    }

    [GeneralFlag]
    public string ValueName => _val;
}
