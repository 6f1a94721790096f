/*
 * Holds one value name and may be applied several times to the assembly or to properties and
 * fields. The name is set only in the constructor.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
public sealed class ValueNameAttribute : Attribute
{
    private readonly string _valueName;

    public ValueNameAttribute([GeneralFlag] string name)
    {
        _valueName = name;
    }

    [GeneralFlag]
    public string ValueName => _valueName;
}
