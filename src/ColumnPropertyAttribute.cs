/*
 * Marker attribute with no data that can be placed only on properties.
 */
using System;

[AttributeUsage(AttributeTargets.Property)]
public sealed class ColumnPropertyAttribute : Attribute
{
    public ColumnPropertyAttribute() { }
}
