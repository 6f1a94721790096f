/// <summary>
/// What a CapabilityAttribute or AccessScopeAttribute covers: the marked item only, or its nested
/// members too. Flags, so the two combine.
/// </summary>
[System.Flags]
public enum AccessLevel
{
    FullControl = 1,
    Nested = 2,
}

/// <summary>
/// How the item a CapabilityAttribute or AccessScopeAttribute marks is used.
/// </summary>
[System.Flags]
public enum ScopeKind
{
    Normal = 0,
    Folder = 1,
}

/// <summary>
/// The value a ProviderAttribute carries. No member of the program names one yet.
/// </summary>
public enum ProviderInfo
{
}

/// <summary>
/// The column type a ParameterTypeAttribute carries. No member of the program names one yet.
/// </summary>
public enum DynamicObjectColumnAttributeValue
{
}
