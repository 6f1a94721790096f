/*
 * Declares an attribute for properties that carries no data.
 */
using System;

[AttributeUsage(AttributeTargets.Property)]
public sealed class TrackedPropertyAttribute : Attribute
{
}
