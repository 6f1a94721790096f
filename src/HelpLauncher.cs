/*
 * Opens help in the browser, either by appending a page slug to a base address from the resource
 * table or by opening one fixed address. A launch failure shows a dialog.
 */
using System.Collections.Generic;
using PermissionsReporter.Core.FileSystem;

public static class HelpLauncher
{
    public static void OpenHelpLink(string page)
    {
        // A page missing from the map becomes lowercase with hyphens, e.g. "Share_Report" becomes
        // "share-report".
        string lookup = LookupMap.Translations.GetValueOrDefault(page, page.ToLowerInvariant().Replace('_', '-'));

        HelpLauncher.OpenUrl(ResourceStringLoader.GetString(401205986) + lookup);
    }

    public static void OpenDefaultHelp()
    {
        HelpLauncher.OpenUrl(ResourceStringLoader.GetString(401205938));
    }

    public static void OpenFallbackHelp()
    {
        HelpLauncher.OpenUrl(ResourceStringLoader.GetString(401205938));
    }

    public static void OpenGenericHelp()
    {
        HelpLauncher.OpenUrl(ResourceStringLoader.GetString(401205938));
    }

    private static void OpenUrl(string url)
    {
        // The URL opens in the default browser; a failure to launch is reported, not thrown.
        if (!PathHelper.OpenWebLink(url))
        {
            global::DialogService.ShowBrowserLaunchFailure();
        }
    }
}
