/*
 * Wraps a glob string together with its tokens, which are computed once by Corvus.Globbing so that
 * each match reuses them instead of tokenizing again. Both IsMatch overloads pass the original
 * glob text, the stored tokens and the caller's comparison to Glob.Match.
 */
using System;

public readonly struct GlobPattern
{
    private readonly string _glob;
    private readonly Corvus.Globbing.GlobToken[] _tokens;

    public GlobPattern(string glob)
    {
        _glob = glob;
        // The scratch buffer gets one slot per glob character, then is trimmed to the count that
        // Tokenize returns, so _tokens holds exactly the tokens produced.
        var buffer = new Corvus.Globbing.GlobToken[glob.Length];
        var globSpan = glob.AsSpan();
        int numTokens;
        {
            Span<Corvus.Globbing.GlobToken> bufferSpan = buffer;
            numTokens = Corvus.Globbing.GlobTokenizer.Tokenize(globSpan, ref bufferSpan);
        }
        _tokens = new Corvus.Globbing.GlobToken[numTokens];
        buffer.AsSpan(..numTokens).CopyTo(_tokens);
    }

    public bool IsMatch(string str, StringComparison comp)
    {
        var span = _glob.AsSpan();
        var tokensSpan = (ReadOnlySpan<Corvus.Globbing.GlobToken>)_tokens;

        return Corvus.Globbing.Glob.Match(span, ref tokensSpan, str.AsSpan(), comp);
    }

    public bool IsMatch(ReadOnlySpan<char> str, StringComparison comp)
    {
        var span = _glob.AsSpan();
        var tokensSpan = (ReadOnlySpan<Corvus.Globbing.GlobToken>)_tokens;

        return Corvus.Globbing.Glob.Match(span, ref tokensSpan, str, comp);
    }
}
