/*
 * Holds one tag string for classes, repeatable on the same class, exposed read-only as Tag.
 */
using System;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class TagAttribute : Attribute
{
    private readonly string _tag;

    public TagAttribute([GeneralFlag] string tag)
    {
        _tag = tag;
    }

    [GeneralFlag]
    public string Tag => _tag;
}
