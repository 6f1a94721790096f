using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter.Core.Localization;
using PermissionsReporter.Core.Settings;

namespace Views;

/// <summary>
/// The program's start. It sets the UI culture, builds the service host and checks the stored
/// licence once, merges the theme resources and the ChromeWindow style, and opens the main window,
/// whose markup creates the main view model. The command-line mode runs through the same start:
/// the view model hands the command line to CommandRunner, and the window is not shown.
/// </summary>
public sealed class App : Application
{
    /// <summary>
    /// Where the resource dictionaries lie in the assembly (their path in the project).
    /// </summary>
    private const string ResourceFolder = "/PermissionsReporter;component/src/Views/";

    [STAThread]
    public static void Main()
    {
        SetUiCulture(LanguageProvider.ResolveStartupCulture());

        AppHost.GetInstance();
        AppHost.ValidateLicense(GlobalSettings.Instance.License);

        var app = new App { ShutdownMode = ShutdownMode.OnMainWindowClose };
        app.MergeResources();
        app.DispatcherUnhandledException += OnDispatcherUnhandledException;
        // The view model's constructor may already start a command-line scan, whose continuation
        // runs through this thread's synchronization context.
        SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(app.Dispatcher));
        var window = new MainWindow();
        if (CommandLineParser.GetCurrent().HasFailed())
        {
            // A command-line run shows no window; CommandRunner ends the process with its exit code.
            app.Run();
        }
        else
        {
            app.Run(window);
        }
    }

    /// <summary>
    /// An exception that reaches the dispatcher goes to the main window as the views send theirs
    /// (a dialog, or the log in a command-line run) and the program goes on.
    /// </summary>
    private static void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        WeakReferenceMessenger.Default.Send(e.Exception);
        e.Handled = true;
    }

    /// <summary>
    /// A culture name this machine does not know leaves the system's UI culture in place.
    /// </summary>
    private static void SetUiCulture(string cultureName)
    {
        try
        {
            var culture = CultureInfo.GetCultureInfo(cultureName);
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }
        catch (CultureNotFoundException)
        {
        }
    }

    /// <summary>
    /// The brushes come first, so the window style's resource references find them.
    /// </summary>
    private void MergeResources()
    {
        Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(ResourceFolder + "ThemeResources.xaml", UriKind.Relative) });
        Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(ResourceFolder + "MainWindowStyle.xaml", UriKind.Relative) });
    }
}
