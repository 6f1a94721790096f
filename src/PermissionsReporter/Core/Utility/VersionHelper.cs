using System.Net;
using System.Net.Http;
using System.Reflection;

namespace PermissionsReporter.Core.Utility;

/// <summary>
/// The running program's version, and the newest published version read from the product site
/// (optionally through the configured web proxy) for the update banner.
/// </summary>
public static class VersionHelper
{
    /// <summary>
    /// The plain-text version file on the product site. The maker's address is not part of the
    /// source, so there is none: while it is null, no update check is made.
    /// </summary>
    public const string? LatestVersionUrl = null;

    public static int GetMajorProductVersion()
    {
        return (Assembly.GetEntryAssembly() ?? typeof(VersionHelper).Assembly).GetName().Version?.Major ?? 0;
    }

    public static async Task<Version> GetLatestVersion(CancellationToken cancellationToken, bool enableWebProxy, string? proxyAddress, int proxyServerPort, string? proxyUsername, string? proxyPassword)
    {
        var handler = new HttpClientHandler();
        if (enableWebProxy && !string.IsNullOrEmpty(proxyAddress))
        {
            var proxy = new WebProxy(proxyAddress, proxyServerPort);
            if (!string.IsNullOrEmpty(proxyUsername))
            {
                proxy.Credentials = new NetworkCredential(proxyUsername, proxyPassword);
            }
            handler.UseProxy = true;
            handler.Proxy = proxy;
        }

        using var client = new HttpClient(handler, true) { Timeout = TimeSpan.FromSeconds(30) };
        var text = await client.GetStringAsync(LatestVersionUrl, cancellationToken).ConfigureAwait(false);
        return ParseVersion(text);
    }

    /// <summary>
    /// Reads the first line of the version file as "major.minor[.build[.revision]]"; anything else
    /// throws FormatException.
    /// </summary>
    public static Version ParseVersion(string text)
    {
        var firstLine = (text ?? string.Empty).Trim().Split('\n')[0].Trim();
        return Version.Parse(firstLine.TrimStart('v', 'V'));
    }
}
