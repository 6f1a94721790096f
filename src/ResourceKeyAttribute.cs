/*
 * Declares an attribute for assemblies, properties and fields that can be applied many times and
 * holds one key string exposed read-only.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
public sealed class ResourceKeyAttribute : Attribute
{
    private readonly string m_key;

    public ResourceKeyAttribute([GeneralFlag] string key)
    {
        m_key = key;
    }

    [GeneralFlag]
    public string Key => m_key;
}
