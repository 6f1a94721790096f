/*
 * Supplies read-only values for an about window: the running assembly's version, the current local
 * year, and a title built from the application name. Nothing is cached, so each read computes its
 * value again.
 */
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.ViewModel;
using System;
using System.Reflection;

namespace Views;

public sealed class AboutViewModel : ViewModelBase
{
    public AboutViewModel()
    {

    }


    public string Version
    {
        get
        {
            return Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? throw new InvalidOperationException("Executing assembly version unavailable");
        }
    }


    public string CurrentYear
    {
        get
        {
            return DateTime.Now.Year.ToString();
        }
    }


    public string WindowTitle
    {
        get
        {
            return "About " + GlobalStrings.ApplicationName;
        }
    }
}
