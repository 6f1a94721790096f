/// <summary>
/// Pairs a folder node with a name.
/// </summary>
public sealed class NamedSource
{
	/// <summary>
	/// Public mutable fields, assigned only by the constructor.
	/// </summary>
	public Views.FolderNode Source;
	public string Name;

	public NamedSource(Views.FolderNode source, string name)
	{
		Source = source;
		Name = name;
	}
}
