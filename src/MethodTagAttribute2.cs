/*
 * Marker attribute with no data, allowed once on a method.
 */
using System;

[AttributeUsage(AttributeTargets.Method)]
public sealed class MethodTagAttribute2 : Attribute {
    public MethodTagAttribute2() {}
}
