using Microsoft.Extensions.DependencyInjection;
using PermissionsReporter.Licensing;

/// <summary>
/// The program's one service host (callers also name it ServiceHost): the dependency-injection
/// provider with the dialog service, the licence state checked once at start, and a restart.
/// </summary>
public sealed class AppHost
{
    private static AppHost? instance;
    private static bool licenseValidated;

    private readonly ServiceProvider serviceProvider;

    private AppHost()
    {
        var services = new ServiceCollection();
        services.AddSingleton<IDialogService, MessageDialogFacade>();
        serviceProvider = services.BuildServiceProvider();
    }

    /// <summary>The error that refused the stored licence at start; null when it was accepted.</summary>
    public static LicenseException? LicenseException { get; private set; }

    public static AppHost GetInstance()
    {
        return instance ??= new AppHost();
    }

    public static AppHost GetCurrent()
    {
        return GetInstance();
    }

    public static bool IsLicenseValidated()
    {
        return licenseValidated;
    }

    /// <summary>
    /// Checks the stored licence once, at start. A refused key is kept in LicenseException and the
    /// program runs as the free edition.
    /// </summary>
    public static void ValidateLicense(License license)
    {
        try
        {
            _ = new LicenseInfo(license, true, true);
            licenseValidated = true;
            LicenseException = null;
        }
        catch (LicenseException ex)
        {
            licenseValidated = false;
            LicenseException = ex;
        }
    }

    public IServiceProvider GetServiceProvider()
    {
        return serviceProvider;
    }

    public IServiceProvider GetServices()
    {
        return serviceProvider;
    }

    /// <summary>Starts a new copy of the program and closes this one.</summary>
    public void Restart()
    {
        var exePath = Environment.ProcessPath;
        if (!string.IsNullOrEmpty(exePath))
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(exePath) { UseShellExecute = false });
        }
        System.Windows.Application.Current?.Shutdown();
    }
}
