/*
 * Marker attribute with no data, allowed once on a parameter.
 */
using System;

[AttributeUsage(AttributeTargets.Parameter)]
public sealed class ParameterTagAttribute : Attribute {
    public ParameterTagAttribute() { }
}
