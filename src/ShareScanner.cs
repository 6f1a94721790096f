/*
 * StartAsync builds a host list from the project settings, queries each host's shares in parallel,
 * and adds the included shares to the store. GetScanHosts picks hosts by the share filter option.
 * IsShareIncluded and IsPathInFolders limit shares to checked project folders when that option
 * asks for it. LogError records per-host or per-domain failures without stopping the scan.
 * Impersonation credentials are read, and the password decrypted, once per scan and shared by all
 * parallel workers. The returned task is a continuation that logs any fault of the scan instead of
 * passing it on.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;

/// Scans the configured computers, domain computers, or hosts of the project folders for shares.
public sealed class ShareScanner
{
    private readonly ScanOperation operation;
    private readonly PermissionsStore store;

    public ShareScanner(ScanOperation context, PermissionsStore host)
    {
        // The operation is required. A null store is accepted, and then every share found is
        // discarded.
        operation = context ?? throw new ArgumentNullException(ResourceStringLoader.GetString(401129973));
        store = host;
    }

    public Task StartAsync()
    {
        // Runs on a pool thread through Task.Run. The host list is built before any query, so
        // domain enumeration also happens off the caller's thread.
        async Task NativeEnumerateSharesInnerAsync()
        {
            System.Collections.Generic.List<string> scanHosts = GetScanHosts();
            // Credentials become empty strings when impersonation is off, and only the WMI query
            // below uses them.
            string impersonationUser = this.operation.Project.UseImpersonation ? this.operation.Project.ImpersonationUser : string.Empty;
            string impersonationDomain = this.operation.Project.UseImpersonation ? this.operation.Project.ImpersonationDomain : string.Empty;
            string impersonationPassword = this.operation.Project.UseImpersonation ? CryptoHelper.DecryptString(this.operation.Project.ImpersonationPassword) : string.Empty;

            // At most one host per processor is queried at a time. Cancelling the operation's
            // token stops new hosts from starting.
            await Parallel.ForEachAsync(scanHosts, new ParallelOptions
            {
                CancellationToken = this.operation.GetCancellationToken(),
                MaxDegreeOfParallelism = Environment.ProcessorCount
            }, (string computer, System.Threading.CancellationToken ct) =>
            {
                try
                {
                    ct.ThrowIfCancellationRequested();

                    // ShareReportUseWmi selects the WMI query with credentials. Otherwise the
                    // native query receives only the host and the token.
                    System.Collections.Generic.IEnumerable<ShareSecurityEntry> shares = this.operation.Project.ShareReportUseWmi
                        ? SharedAccessQuery.GetWmiShareAccessEntries(computer, impersonationDomain, impersonationUser, impersonationPassword, ct)
                        : SharedAccessQuery.GetShareAccessEntries(computer, ct);

                    foreach (ShareSecurityEntry share in shares)
                    {
                        if (this.IsShareIncluded(share))
                        {
                            // Several workers run this concurrently, so AddShareSecurityEntry is
                            // called in parallel.
                            store?.AddShareSecurityEntry(share);
                        }
                    }

                    return ValueTask.CompletedTask;
                }
                catch (OperationCanceledException)
                {
                    return ValueTask.CompletedTask;
                }
                catch (Exception ex) when (ex is not OutOfMemoryException)
                {
                    // A failing host is logged with its name and skipped. OutOfMemoryException is
                    // not caught and propagates out of the whole loop.
                    LogError(ex, ResourceStringLoader.GetString(401129746), computer);
                    return ValueTask.CompletedTask;
                }
            });
        }

        // CancellationToken.None and the absence of a continuation condition make the logger run
        // for faulted, cancelled and completed scans alike. A cancelled scan has no Exception and
        // logs nothing.
        return Task.Run(NativeEnumerateSharesInnerAsync, this.operation.GetCancellationToken()).ContinueWith(delegate (Task finished)
        {
            if (finished.Exception is not null)
            {
                LogError(finished.Exception, ResourceStringLoader.GetString(401129777), string.Empty);
            }
        }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
    }

    private bool IsShareIncluded(ShareSecurityEntry e)
    {
        // Only ReportOnlySharesInFolders filters shares; every other option keeps all of them.
        if (this.operation.Project.SharePermissionsFilter != Project.SharePermissionsFilterOption.ReportOnlySharesInFolders)
        {
            return true;
        }

        return ShareScanner.IsPathInFolders(e.Path, this.operation.Project.Folders);
    }

    /// Determines whether any checked folder lies at or below the share path.
    public static bool IsPathInFolders(string sharePath, System.Collections.Generic.IEnumerable<ProjectFolder> shareReportFolders)
    {
        // A share is kept when a checked folder's normalized path starts with the share's
        // normalized path, ignoring case. Unchecked folders never count, and an empty folder list
        // yields false.
        string shareWhackedPath = PathCommon.GetWhackedPath(sharePath);

        return shareReportFolders.Any(delegate (ProjectFolder sharedFolder)
        {
            return sharedFolder.IsChecked && PathCommon.GetWhackedPath(sharedFolder.FolderPath)
                .StartsWith(shareWhackedPath, StringComparison.OrdinalIgnoreCase);
        });
    }

    /// Splits a list separated by commas, semicolons or pipes into trimmed, non-empty entries.
    public static string[] SplitList(string? value)
    {
        // Example: "a, b;;c|" gives ["a", "b", "c"], and null gives an empty array.
        return (value ?? string.Empty).Split(new char[] { ',', ';', '|' },
            StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
    }

    private System.Collections.Generic.List<string> GetScanHosts()
    {
        Project? project = this.operation.Project;
        System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();

        switch (project.SharePermissionsFilter)
        {
            case Project.SharePermissionsFilterOption.ReportAllSharesPerHost:
            case Project.SharePermissionsFilterOption.ReportOnlySharesInFolders:
                {
                    // Each checked folder contributes the computer named in its path, or the local
                    // machine name when the path yields none.
                    list.AddRange(project.Folders.Where(delegate (ProjectFolder e)
                    {
                        return e.IsChecked;
                    }).Select((ProjectFolder e) => PathHelper.GetComputerFromPath(e.FolderPath)).Select(delegate (string e)
                    {
                        if (!string.IsNullOrEmpty(e))
                        {
                            return e;
                        }

                        return Environment.MachineName;
                    }));
                    break;
                }

            case Project.SharePermissionsFilterOption.ReportSharesOnSpecifiedHosts:
                list.AddRange(ShareScanner.SplitList(project.ShareReportHosts));
                break;

            case Project.SharePermissionsFilterOption.ReportSharesOnSpecifiedDomains:
                // Domains are enumerated one at a time, and cancellation stops the loop before the
                // next domain. A domain that fails is logged and skipped while the others
                // continue.
                foreach (string domain in ShareScanner.SplitList(project.ShareReportDomains))
                {
                    if (this.operation.GetCancellationToken().IsCancellationRequested)
                    {
                        break;
                    }

                    try
                    {
                        string impersonationUser = project.UseImpersonation ? this.operation.Project.ImpersonationUser : string.Empty;
                        string impersonationPassword = project.UseImpersonation ? CryptoHelper.DecryptString(project.ImpersonationPassword) : string.Empty;

                        list.AddRange(SharedAccessQuery.GetComputerNames(domain, impersonationUser, impersonationPassword, this.operation.GetCancellationToken()));
                    }
                    catch (Exception ex) when (ex is not OutOfMemoryException)
                    {
                        LogError(ex, ResourceStringLoader.GetString(401129982), domain);
                    }
                }
                break;

            // The list stays empty, so StartAsync queries no host.
            case Project.SharePermissionsFilterOption.ReportNothing:
                break;
        }

        // Duplicates are removed ignoring case, keeping the first spelling. For example, "SRV1"
        // from one folder and "srv1" from another are queried once.
        return list.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }

    private static void LogError(System.Exception e, string where, string p)
    {
        // A null exception logs nothing. Otherwise the message joins a resource prefix, the
        // location text and the exception's full message, and p is passed alongside it.
        if (e != null)
        {
            LanguageUtils.IgnoreErrors(delegate
            {
                Logger.Instance.AddError(ResourceStringLoader.GetString(401131351) + where + ResourceStringLoader.GetString(401139255) + ExceptionExtensions.GetFullMessage(e), p);
            });
        }
    }
}
