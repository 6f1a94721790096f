/*
 * Supplies read-only text for an About window: the running assembly's version, the current year
 * and a title built from the application name.
 */
using System;
using System.Reflection;
using CommunityToolkit.Mvvm.Input;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.ViewModel;

namespace Permissions.Views
{
    public sealed class AboutViewModel : ViewModelBase
    {
        public AboutViewModel()
        {
        }

        public string Version
        {
            get
            {
                var version = Assembly.GetExecutingAssembly().GetName().Version?.ToString();

                // A missing assembly version throws instead of showing a blank version string.
                if (version == null) throw new InvalidOperationException("Version is null");

                return version;
            }
        }

        public string CurrentYear => DateTime.Now.Year.ToString();

        public string WindowTitle => "About " + GlobalStrings.ApplicationName;
    }
}
