/*
 * Declares an attribute for methods that carries no data.
 */
using System;

[AttributeUsage(AttributeTargets.Method)]
public sealed class CommandAttribute2 : Attribute
{
}
