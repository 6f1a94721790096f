/*
 * Shows the application's version, the current year and a window title built from the application
 * name, all read fresh on each property get.
 */
using System;
using System.Reflection;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.ViewModel;

namespace Views;

public sealed class AboutViewModel : ViewModelBase
{
    public AboutViewModel()
    {
    }

    /// <summary>
    /// Throws rather than returning null when the executing assembly has no version.
    /// </summary>
    public string Version => Assembly.GetExecutingAssembly().GetName().Version?.ToString() ??
                             throw new InvalidOperationException("Assembly version is not defined");

    public string CurrentYear => DateTime.Now.Year.ToString();

    public string WindowTitle => "About " + GlobalStrings.ApplicationName;
}
