/*
 * Declares an attribute for classes that carries no data.
 */
using System;

[AttributeUsage(AttributeTargets.Class)]
public sealed class ScreenAttribute : Attribute
{
}
