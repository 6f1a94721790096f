/*
 * Marker attribute with no members, applicable only to parameters.
 */
using System;

[AttributeUsage(AttributeTargets.Parameter)]
public sealed class ParameterFlagAttribute: Attribute
{
}
