using System.Diagnostics;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using PermissionsReporter.Core.Utility;

/// <summary>
/// Sends events and exceptions to Application Insights while telemetry is enabled.
/// </summary>
public sealed class TelemetryHelper
{
    /// <summary>
    /// True if telemetry may be sent.
    /// </summary>
    private static bool telemetryEnabled;

    /// <summary>
    /// Static telemetry client for Application Insights tracking, shared by all callers.
    /// </summary>
    private static readonly TelemetryClient telemetryClient = CreateTelemetryClient();

    /// <summary>
    /// Returns false while a debugger is attached, even after SetTelemetryEnabled(true), so debug
    /// sessions send nothing.
    /// </summary>
    public static bool IsTelemetryEnabled() => telemetryEnabled && !Debugger.IsAttached;

    /// <summary>
    /// Enables or disables sending telemetry.
    /// </summary>
    public static void SetTelemetryEnabled(bool enabled) { telemetryEnabled = enabled; }

    private static TelemetryClient CreateTelemetryClient()
    {
        TelemetryConfiguration config = new()
        {
            ConnectionString = ResourceStringLoader.GetString(401195931)
        };

        // DeveloperMode is fixed when the client is first built, because the client is created
        // once for the process.
        config.TelemetryChannel = new InMemoryChannel()
        {
            DeveloperMode = Debugger.IsAttached
        };

        // The session id is new for each process. The user id is a hash of user and machine name,
        // not the names themselves. .NET randomizes string hashes per process, so the same user
        // gets a different id on each run.
        return new TelemetryClient(config)
        {
            Context =
            {
                Component = {Version = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version?.ToString()},
                Session   = {Id      = Guid.NewGuid().ToString()},
                User      = {Id      = (Environment.UserName + Environment.MachineName).GetHashCode().ToString()},
                Device    = {OperatingSystem = Environment.OSVersion.ToString()}
            }
        };
    }

    /// <summary>
    /// Send an event to Application Insights.
    /// </summary>
    /// <param name="eventName">The event name to send.</param>
    /// <param name="properties">Custom properties to send with the event.</param>
    /// <param name="metrics">Metrics to send with the event.</param>
    public static void TrackEvent
    (
        string eventName,
        IDictionary<string, string>? properties,
        IDictionary<string, double>? metrics
    )
    {
        if (!IsTelemetryEnabled())
        {
            return;
        }

        // Tracking errors are swallowed so telemetry never throws into the caller.
        LanguageUtils.IgnoreErrors(() =>
        {
            telemetryClient.TrackEvent(eventName, properties, metrics);
        });
    }

    /// <summary>
    /// Send an exception to Application Insights.
    /// </summary>
    /// <param name="exception">The exception to track.</param>
    public static void TrackException(Exception? exception)
    {
        if (exception is null || !IsTelemetryEnabled())
        {
            return;
        }

        LanguageUtils.IgnoreErrors(() =>
        {
            // Exceptions go out as Critical and are flushed at once, so they can reach the service
            // even if the process ends right after.
            ExceptionTelemetry errorTrack = new(exception) { SeverityLevel = SeverityLevel.Critical };
            telemetryClient.TrackException(errorTrack);

            FlushTelemetry();
        });
    }

    /// <summary>
    /// Flush the telemetry queue.
    /// </summary>
    public static void FlushTelemetry()
    {
        if (!IsTelemetryEnabled())
        {
            return;
        }

        // The token cancels the flush and Wait stops waiting after the same 5 seconds, so an
        // unreachable endpoint blocks the caller for about 5 seconds at most.
        TimeSpan timeout = TimeSpan.FromSeconds(5);
        LanguageUtils.IgnoreErrors(() =>
        {
            CancellationTokenSource token = new(timeout);
            return telemetryClient.FlushAsync(token.Token).Wait(timeout);
        }, false);
    }
}
