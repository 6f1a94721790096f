// Stand-in for QuestPDF (fonts: a PDFsharp 6.2.4 IFontResolver over the machine's installed TrueType fonts, and cached font metrics).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

/// <summary>
/// A font at one size with its line metrics and a per-character width cache.
/// </summary>
internal sealed class FontInfo
{
    private readonly XGraphics measureGraphics;
    private readonly Dictionary<int, float> widths = new Dictionary<int, float>();

    internal FontInfo(XFont font, XGraphics measureGraphics)
    {
        Font = font;
        this.measureGraphics = measureGraphics;
        LineHeight = (float)font.GetHeight();
        Ascent = (float)(font.Size * font.Metrics.Ascent / font.Metrics.UnitsPerEm);
    }

    internal XFont Font { get; }

    internal float LineHeight { get; }

    internal float Ascent { get; }

    /// <summary>
    /// Width in points, as the sum of the characters' advance widths.
    /// </summary>
    internal float Measure(string text)
    {
        float total = 0;
        for (var i = 0; i < text.Length; i++)
        {
            int codePoint = text[i];
            var length = 1;
            if (char.IsSurrogatePair(text, i))
            {
                codePoint = char.ConvertToUtf32(text[i], text[i + 1]);
                length = 2;
            }

            if (!widths.TryGetValue(codePoint, out var width))
            {
                width = (float)measureGraphics.MeasureString(text.Substring(i, length), Font).Width;
                widths[codePoint] = width;
            }

            total += width;
            i += length - 1;
        }

        return total;
    }
}

/// <summary>
/// Fonts of one document render, by family, size, weight and slant.
/// </summary>
internal sealed class FontCache : IDisposable
{
    /// <summary>
    /// The family asked for when no style names one; the resolver maps it to an installed font.
    /// </summary>
    internal const string DefaultFamily = "Arial";

    private readonly XGraphics measureGraphics;
    private readonly Dictionary<string, FontInfo> fonts = new Dictionary<string, FontInfo>();

    internal FontCache()
    {
        SystemFontResolver.EnsureInstalled();
        measureGraphics = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);
    }

    internal FontInfo Get(TextStyle style)
    {
        var family = string.IsNullOrWhiteSpace(style.Family) ? DefaultFamily : style.Family;
        var size = style.Size ?? TextStyle.DefaultFontSize;
        var bold = style.IsBold ?? false;
        var italic = style.IsItalic ?? false;
        var key = string.Join("|", family, size.ToString(CultureInfo.InvariantCulture), bold, italic);
        if (!fonts.TryGetValue(key, out var info))
        {
            var fontStyle = XFontStyleEx.Regular;
            if (bold)
            {
                fontStyle |= XFontStyleEx.Bold;
            }

            if (italic)
            {
                fontStyle |= XFontStyleEx.Italic;
            }

            var font = new XFont(family, size, fontStyle, new XPdfFontOptions(PdfFontEncoding.Unicode));
            info = new FontInfo(font, measureGraphics);
            fonts[key] = info;
        }

        return info;
    }

    public void Dispose()
    {
        measureGraphics.Dispose();
    }
}

/// <summary>
/// Resolves every family to a TrueType font installed on the machine: the family itself when it is
/// one of the known ones and installed, else the first installed of Segoe UI, Arial, DejaVu Sans and
/// Liberation Sans (C:\Windows\Fonts on Windows, /usr/share/fonts and the user's font folders
/// elsewhere). Missing bold or italic faces are simulated from the regular face.
/// </summary>
internal sealed class SystemFontResolver : IFontResolver
{
    private static readonly object Gate = new object();
    private static bool installed;

    // Regular, bold, italic, bold italic.
    private static readonly (string Family, string[] Files)[] KnownFamilies =
    {
        ("Segoe UI", new[] { "segoeui.ttf", "segoeuib.ttf", "segoeuii.ttf", "segoeuiz.ttf" }),
        ("Arial", new[] { "arial.ttf", "arialbd.ttf", "ariali.ttf", "arialbi.ttf" }),
        ("Calibri", new[] { "calibri.ttf", "calibrib.ttf", "calibrii.ttf", "calibriz.ttf" }),
        ("Verdana", new[] { "verdana.ttf", "verdanab.ttf", "verdanai.ttf", "verdanaz.ttf" }),
        ("Tahoma", new[] { "tahoma.ttf", "tahomabd.ttf", null, null }),
        ("DejaVu Sans", new[] { "DejaVuSans.ttf", "DejaVuSans-Bold.ttf", "DejaVuSans-Oblique.ttf", "DejaVuSans-BoldOblique.ttf" }),
        ("Liberation Sans", new[] { "LiberationSans-Regular.ttf", "LiberationSans-Bold.ttf", "LiberationSans-Italic.ttf", "LiberationSans-BoldItalic.ttf" }),
    };

    private static readonly string[] FallbackOrder = { "Segoe UI", "Arial", "DejaVu Sans", "Liberation Sans" };

    private readonly Dictionary<string, string> fileIndex = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, byte[]> faces = new Dictionary<string, byte[]>(StringComparer.Ordinal);

    private SystemFontResolver()
    {
        foreach (var directory in GetFontDirectories())
        {
            IndexDirectory(directory);
        }
    }

    /// <summary>
    /// Installs the resolver once per process, unless the program has installed its own.
    /// </summary>
    internal static void EnsureInstalled()
    {
        lock (Gate)
        {
            if (installed)
            {
                return;
            }

            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.FontResolver = new SystemFontResolver();
            }

            installed = true;
        }
    }

    public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
    {
        var files = FindFamily(familyName);
        if (files == null)
        {
            foreach (var fallback in FallbackOrder)
            {
                files = FindFamily(fallback);
                if (files != null)
                {
                    break;
                }
            }
        }

        if (files == null)
        {
            foreach (var (family, _) in KnownFamilies)
            {
                files = FindFamily(family);
                if (files != null)
                {
                    break;
                }
            }
        }

        if (files == null)
        {
            throw new InvalidOperationException("No usable TrueType font was found on this machine (looked for Segoe UI, Arial, DejaVu Sans and Liberation Sans).");
        }

        var wanted = (bold ? 1 : 0) + (italic ? 2 : 0);
        if (files[wanted] != null)
        {
            return new FontResolverInfo(files[wanted]);
        }

        // Bold italic falls back to bold (slanted), then italic (emboldened), then regular.
        if (wanted == 3 && files[1] != null)
        {
            return new FontResolverInfo(files[1], false, true);
        }

        if (wanted == 3 && files[2] != null)
        {
            return new FontResolverInfo(files[2], true, false);
        }

        return new FontResolverInfo(files[0], bold, italic);
    }

    public byte[] GetFont(string faceName)
    {
        lock (faces)
        {
            if (!faces.TryGetValue(faceName, out var data))
            {
                data = File.ReadAllBytes(faceName);
                faces[faceName] = data;
            }

            return data;
        }
    }

    /// <summary>
    /// Paths of the family's four faces (null where missing), or null when its regular face is not
    /// installed.
    /// </summary>
    private string[] FindFamily(string familyName)
    {
        foreach (var (family, files) in KnownFamilies)
        {
            if (!string.Equals(family, familyName?.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var paths = new string[4];
            for (var i = 0; i < 4; i++)
            {
                if (files[i] != null && fileIndex.TryGetValue(files[i], out var path))
                {
                    paths[i] = path;
                }
            }

            return paths[0] != null ? paths : null;
        }

        return null;
    }

    private static IEnumerable<string> GetFontDirectories()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            var windowsFonts = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
            yield return string.IsNullOrEmpty(windowsFonts) ? @"C:\Windows\Fonts" : windowsFonts;
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "Windows", "Fonts");
            yield break;
        }

        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        yield return "/usr/share/fonts";
        yield return "/usr/local/share/fonts";
        yield return "/Library/Fonts";
        yield return "/System/Library/Fonts";
        if (!string.IsNullOrEmpty(home))
        {
            yield return Path.Combine(home, ".fonts");
            yield return Path.Combine(home, ".local", "share", "fonts");
        }
    }

    private void IndexDirectory(string directory)
    {
        try
        {
            if (!Directory.Exists(directory))
            {
                return;
            }

            foreach (var file in Directory.EnumerateFiles(directory, "*.ttf", new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true, MatchCasing = MatchCasing.CaseInsensitive }))
            {
                var name = Path.GetFileName(file);
                if (!fileIndex.ContainsKey(name))
                {
                    fileIndex[name] = file;
                }
            }
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }
}
