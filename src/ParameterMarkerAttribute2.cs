/*
 * Marker attribute with no members that can be applied only to parameters.
 */
using System;

[AttributeUsage(AttributeTargets.Parameter)]
public sealed class ParameterMarkerAttribute2 : Attribute
{
}
