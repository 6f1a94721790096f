/*
 * Marker attribute with no members, allowed once per method or parameter.
 */
using System;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, AllowMultiple = false)]
public sealed class OptOutAttribute : Attribute
{
}
