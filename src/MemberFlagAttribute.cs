/*
 * Marker attribute with no members for methods, properties, fields, parameters and delegates.
 */
using System;

[AttributeUsage(AttributeTargets.Method |
    AttributeTargets.Property |
    AttributeTargets.Field |
    AttributeTargets.Parameter |
    AttributeTargets.Delegate)]
public sealed class MemberFlagAttribute: Attribute
{
}
