/// <summary>
/// Kinds of object whose security is reported, each with a fixed int value.
/// </summary>
public enum SecurableObjectKind : int
{
    Folder = 0,
    File = 1,
    Principal = 2,
    Owner = 3,
    Share = 4
}
