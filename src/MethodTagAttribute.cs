/*
 * Declares an empty marker attribute that can be applied only to methods.
 */
using System;

[AttributeUsage(AttributeTargets.Method)]
public sealed class MethodTagAttribute : Attribute
{
}
