// Stand-in for LinkDotNet.StringBuilder (ValueStringBuilder): a ref struct over System.Text.StringBuilder.
using System;

namespace LinkDotNet.StringBuilder;

/// <summary>
/// Builds a string piece by piece. The text lives in a heap StringBuilder sized from the initial
/// buffer, so copies of the struct (such as the readonly copy a using statement makes) all see the
/// same text.
/// </summary>
public ref struct ValueStringBuilder
{
    private readonly System.Text.StringBuilder _builder;

    /// <summary>
    /// The buffer's length is used as the starting capacity; its contents are not read.
    /// </summary>
    public ValueStringBuilder(Span<char> initialBuffer)
    {
        _builder = new System.Text.StringBuilder(Math.Max(initialBuffer.Length, 16));
    }

    public readonly int Length => _builder?.Length ?? 0;

    public readonly void Append(string value)
    {
        _builder.Append(value);
    }

    public readonly void Append(char value)
    {
        _builder.Append(value);
    }

    public override readonly string ToString() => _builder?.ToString() ?? string.Empty;

    /// <summary>
    /// Drops the text; the builder must not be used afterwards.
    /// </summary>
    public readonly void Dispose()
    {
        _builder?.Clear();
    }
}
