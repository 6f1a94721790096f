// Stand-in for Corvus.Globbing (GlobToken): one token of a tokenized glob, kept as a range of the
// pattern text.
namespace Corvus.Globbing;

/// <summary>
/// One piece of a glob pattern. A token holds no text of its own: it points into the pattern it was
/// made from, so it must be matched together with that same pattern.
/// </summary>
public readonly struct GlobToken
{
    internal GlobToken(GlobTokenType type, int start, int length)
    {
        Type = type;
        Start = start;
        Length = length;
    }

    internal GlobTokenType Type { get; }

    /// <summary>Index of the token's first character in the pattern.</summary>
    internal int Start { get; }

    /// <summary>Number of pattern characters the token covers (at least one).</summary>
    internal int Length { get; }
}

internal enum GlobTokenType : byte
{
    /// <summary>Characters that must appear as written.</summary>
    Literal,

    /// <summary><c>?</c>: any one character.</summary>
    AnyCharacter,

    /// <summary><c>*</c> (or several stars in a row): any run of characters, empty included.</summary>
    AnySequence,

    /// <summary><c>[...]</c>: one character from (or, after ! or ^, not from) a set of characters and ranges.</summary>
    CharacterClass,
}
