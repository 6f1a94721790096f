/*
 * Assembly-level attribute that stores one string, given to the constructor and read back through
 * Value; an assembly may carry several.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
public sealed class AssemblyTagAttribute2 : Attribute
{
	private readonly string _value;

	public AssemblyTagAttribute2([GeneralFlag] string value)
	{
		_value = value;
	}

	[GeneralFlag]
	public string Value => _value;
}
