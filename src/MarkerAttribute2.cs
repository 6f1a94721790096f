/*
 * Carries no data. It only marks classes, methods, properties, fields, events, interfaces,
 * parameters, delegates and generic parameters.
 */
using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field |
                AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Parameter |
                AttributeTargets.Delegate | AttributeTargets.GenericParameter)]
public sealed class MarkerAttribute2 : Attribute;
