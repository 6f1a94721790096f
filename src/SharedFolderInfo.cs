/// <summary>
/// One disk share found on a server during share discovery: server, share name and remark.
/// </summary>
public sealed class SharedFolderInfo
{
    public SharedFolderInfo(string serverName, string name, string description)
    {
        ServerName = serverName ?? string.Empty;
        Name = name ?? string.Empty;
        Description = description ?? string.Empty;
    }

    public string ServerName { get; }

    public string Name { get; }

    /// <summary>
    /// The share's remark; empty when it has none.
    /// </summary>
    public string Description { get; }
}
