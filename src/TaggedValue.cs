/// <summary>
/// A payload with a tag and optional attached data.
/// </summary>
public sealed class TaggedValue
{
	/// <summary>
	/// Null when built with only a tag.
	/// </summary>
	private readonly object _payload;
	private readonly string _tag;
	/// <summary>
	/// The one mutable member, changeable after construction.
	/// </summary>
	private object _attachedData;

	public TaggedValue(string tag)
	{
		_tag = tag;
	}

	public TaggedValue(object payload, string tag)
	{
		_payload = payload;
		_tag = tag;
	}

	public object GetPayload()
	{
		return _payload;
	}

	public string Tag => _tag;

	public object GetAttachedData()
	{
		return _attachedData;
	}

	public void SetAttachedData(object data)
	{
		_attachedData = data;
	}
}
