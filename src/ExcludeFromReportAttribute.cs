/*
 * Empty attribute that can mark properties, fields and parameters.
 */
using System;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class ExcludeFromReportAttribute : Attribute
{
}
