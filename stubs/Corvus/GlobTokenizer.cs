// Stand-in for Corvus.Globbing (GlobTokenizer): splits a glob pattern into tokens.
using System;

namespace Corvus.Globbing;

/// <summary>
/// Splits a glob into tokens. Syntax: <c>*</c> any run of characters (empty included), <c>?</c> any
/// one character, <c>[abc]</c> / <c>[a-z]</c> one character of a set, <c>[!abc]</c> / <c>[^abc]</c>
/// one character not in it (a ']' right after the opening bracket or negation is a member). A '['
/// with no closing ']' is a literal. Everything else, backslash included (Windows paths and
/// DOMAIN\user names), is literal; write <c>[*]</c>, <c>[?]</c> or <c>[[]</c> to match those
/// characters themselves. The callers match file names, SID strings, account names and Windows
/// paths, never '/'-separated paths, so '/' is an ordinary character and <c>**</c> means the same as
/// <c>*</c>.
/// </summary>
public static class GlobTokenizer
{
    /// <summary>
    /// Tokenizes <paramref name="glob"/> into <paramref name="tokens"/>. Each token covers at least one
    /// pattern character, so a buffer as long as the pattern is always enough; a shorter buffer is
    /// replaced by a larger array.
    /// </summary>
    /// <returns>The number of tokens written.</returns>
    public static int Tokenize(ReadOnlySpan<char> glob, ref Span<GlobToken> tokens)
    {
        int count = 0;
        int index = 0;
        while (index < glob.Length)
        {
            GlobToken token = ReadToken(glob, index);
            if (count == tokens.Length)
            {
                var larger = new GlobToken[Math.Max(glob.Length, 4)];
                tokens.Slice(0, count).CopyTo(larger);
                tokens = larger;
            }

            tokens[count++] = token;
            index += token.Length;
        }

        return count;
    }

    private static GlobToken ReadToken(ReadOnlySpan<char> glob, int start)
    {
        char c = glob[start];
        if (c == '*')
        {
            int end = start + 1;
            while (end < glob.Length && glob[end] == '*')
            {
                end++;
            }

            return new GlobToken(GlobTokenType.AnySequence, start, end - start);
        }

        if (c == '?')
        {
            return new GlobToken(GlobTokenType.AnyCharacter, start, 1);
        }

        if (c == '[')
        {
            int close = FindClassEnd(glob, start);
            if (close > 0)
            {
                return new GlobToken(GlobTokenType.CharacterClass, start, close - start + 1);
            }

            // An unclosed '[' stands for itself.
            return new GlobToken(GlobTokenType.Literal, start, 1);
        }

        int literalEnd = start + 1;
        while (literalEnd < glob.Length && glob[literalEnd] != '*' && glob[literalEnd] != '?' && glob[literalEnd] != '[')
        {
            literalEnd++;
        }

        return new GlobToken(GlobTokenType.Literal, start, literalEnd - start);
    }

    /// <summary>
    /// Returns the index of the ']' closing the class opened at <paramref name="open"/>, or -1.
    /// </summary>
    private static int FindClassEnd(ReadOnlySpan<char> glob, int open)
    {
        int index = open + 1;
        if (index < glob.Length && (glob[index] == '!' || glob[index] == '^'))
        {
            index++;
        }

        // The first member may be ']' itself.
        if (index < glob.Length && glob[index] == ']')
        {
            index++;
        }

        while (index < glob.Length)
        {
            if (glob[index] == ']')
            {
                return index;
            }

            index++;
        }

        return -1;
    }
}
