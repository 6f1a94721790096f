/*
 * Wraps a single filter value of any type as object. Equality defers to the wrapped objects' own
 * Equals, and a null value hashes to 0 and prints as an empty string.
 */
namespace PermissionsReporter.Model;

public class FilterValue
{
	public FilterValue()
	{
		Value = null;
	}

	public FilterValue(FilterValue filterValue)
	{
		Value = filterValue.Value;
	}

	public FilterValue(object value)
	{
		Value = value;
	}

	public bool IsEmpty => Value == null;
	public object? Value { get; set; }

	public override string ToString()
	{
		string v = Value == null ? string.Empty : Value.ToString();
		// This also covers ToString implementations that return null.
		return v ?? string.Empty;
	}

	public override bool Equals(object? obj)
	{
		if (obj is null)
		{
			return false;
		}

		if (ReferenceEquals(this, obj))
		{
			return true;
		}

		return obj.GetType() == GetType() && Equals((FilterValue)obj);
	}

	public override int GetHashCode()
	{
		return Value != null ? HashCode.Combine(Value) : 0;
	}

	protected bool Equals(FilterValue other)
	{
		return Equals(Value, other.Value);
	}
}
