// Stand-in for Corvus.Globbing (Glob.Match): matches a whole string against a glob pattern.
using System;

namespace Corvus.Globbing;

/// <summary>
/// Glob matching (syntax on <see cref="GlobTokenizer"/>). The whole value must match the whole
/// pattern; the comparison decides case handling for literals and character classes.
/// </summary>
public static class Glob
{
    private const int StackLimit = 256;

    public static bool Match(string glob, string value, StringComparison comparison)
    {
        ArgumentNullException.ThrowIfNull(glob);
        ArgumentNullException.ThrowIfNull(value);
        return Match(glob.AsSpan(), value.AsSpan(), comparison);
    }

    /// <summary>
    /// Tokenizes the pattern and matches it; callers that reuse a pattern tokenize it once and call the
    /// overload taking tokens.
    /// </summary>
    public static bool Match(ReadOnlySpan<char> glob, ReadOnlySpan<char> value, StringComparison comparison)
    {
        Span<GlobToken> buffer = glob.Length <= StackLimit / 4 ? stackalloc GlobToken[glob.Length] : new GlobToken[glob.Length];
        int count = GlobTokenizer.Tokenize(glob, ref buffer);
        ReadOnlySpan<GlobToken> tokens = buffer.Slice(0, count);
        return Match(glob, ref tokens, value, comparison);
    }

    /// <summary>
    /// Matches <paramref name="value"/> against tokens made by <see cref="GlobTokenizer.Tokenize"/>
    /// from the same <paramref name="glob"/> text.
    /// </summary>
    public static bool Match(ReadOnlySpan<char> glob, ref ReadOnlySpan<GlobToken> tokens, ReadOnlySpan<char> value, StringComparison comparison)
    {
        bool ignoreCase = comparison == StringComparison.OrdinalIgnoreCase
            || comparison == StringComparison.CurrentCultureIgnoreCase
            || comparison == StringComparison.InvariantCultureIgnoreCase;
        int n = value.Length;

        // reachable[i]: the tokens seen so far can match value[..i] exactly. One pass per token keeps
        // the cost at tokens x length with no backtracking.
        Span<bool> reachable = n < StackLimit ? stackalloc bool[n + 1] : new bool[n + 1];
        Span<bool> next = n < StackLimit ? stackalloc bool[n + 1] : new bool[n + 1];
        reachable.Clear();
        reachable[0] = true;

        foreach (GlobToken token in tokens)
        {
            next.Clear();
            bool any = false;
            ReadOnlySpan<char> text = glob.Slice(token.Start, token.Length);
            switch (token.Type)
            {
                case GlobTokenType.Literal:
                    for (int i = 0; i + text.Length <= n; i++)
                    {
                        if (reachable[i] && value.Slice(i, text.Length).Equals(text, comparison))
                        {
                            next[i + text.Length] = true;
                            any = true;
                        }
                    }

                    break;

                case GlobTokenType.AnyCharacter:
                    for (int i = 0; i < n; i++)
                    {
                        if (reachable[i])
                        {
                            next[i + 1] = true;
                            any = true;
                        }
                    }

                    break;

                case GlobTokenType.CharacterClass:
                    for (int i = 0; i < n; i++)
                    {
                        if (reachable[i] && ClassContains(text, value[i], ignoreCase, comparison))
                        {
                            next[i + 1] = true;
                            any = true;
                        }
                    }

                    break;

                case GlobTokenType.AnySequence:
                    // Everything at or after the first reachable position is reachable.
                    int first = reachable.IndexOf(true);
                    if (first >= 0)
                    {
                        next.Slice(first).Fill(true);
                        any = true;
                    }

                    break;
            }

            if (!any)
            {
                return false;
            }

            Span<bool> swap = reachable;
            reachable = next;
            next = swap;
        }

        return reachable[n];
    }

    /// <summary>
    /// Tests one character against a class written as "[...]" (brackets included).
    /// </summary>
    private static bool ClassContains(ReadOnlySpan<char> classText, char c, bool ignoreCase, StringComparison comparison)
    {
        ReadOnlySpan<char> body = classText.Slice(1, classText.Length - 2);
        bool negated = body.Length > 0 && (body[0] == '!' || body[0] == '^');
        if (negated)
        {
            body = body.Slice(1);
        }

        bool found = false;
        for (int i = 0; i < body.Length && !found; i++)
        {
            if (i + 2 < body.Length && body[i + 1] == '-')
            {
                char low = body[i];
                char high = body[i + 2];
                found = InRange(c, low, high)
                    || (ignoreCase && (InRange(char.ToUpperInvariant(c), low, high) || InRange(char.ToLowerInvariant(c), low, high)));
                i += 2;
            }
            else
            {
                found = SameChar(body[i], c, ignoreCase, comparison);
            }
        }

        return found != negated;
    }

    private static bool InRange(char c, char low, char high) => c >= low && c <= high;

    private static bool SameChar(char a, char b, bool ignoreCase, StringComparison comparison)
    {
        return a == b
            || (ignoreCase && new ReadOnlySpan<char>(in a).Equals(new ReadOnlySpan<char>(in b), comparison));
    }
}
