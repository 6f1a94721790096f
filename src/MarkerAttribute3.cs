/*
 * Marker attribute with no members, usable on types, interfaces, members, parameters and generic
 * parameters, once per target.
 */
using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Property |
                AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Parameter |
                AttributeTargets.GenericParameter)]
public sealed class MarkerAttribute3 : Attribute
{
}
