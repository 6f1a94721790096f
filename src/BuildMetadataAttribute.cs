/*
 * Assembly-level attribute that can be applied more than once. Each use carries a key and an
 * optional value, and the one-argument constructor leaves Value null.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
public sealed class BuildMetadataAttribute : Attribute
{
    private readonly string _key;

    private readonly string _value;

    [GeneralFlag]
    public string Key => _key;

    [MarkerAttribute2]
    public string Value => _value;

    public BuildMetadataAttribute([GeneralFlag] string key, string value)
    {
        _key = key;
        _value = value;
    }

    public BuildMetadataAttribute([GeneralFlag] string key)
        : this(key, (string)null)
    {
    }
}
