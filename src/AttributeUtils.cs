/*
 * Declares two memberless marker attributes: one for parameters, one for methods.
 */
using System;

[AttributeUsage(AttributeTargets.Parameter)]
public sealed class ParameterTagAttribute2 : Attribute { }

[AttributeUsage(AttributeTargets.Method)]
public sealed class MethodTagAttribute3 : Attribute { }
