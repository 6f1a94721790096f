/*
 * Works out which remote computer, if any, a path refers to, and opens files, links or a command
 * prompt through new processes. A path starting with the local root drive letter gives null. A UNC
 * path gives its host. A mapped network drive gives the host of its UNC target. Drive types are
 * cached per letter.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;

namespace PermissionsReporter.Core.FileSystem;

public static class PathHelper
{
    /// <summary>
    /// Keyed by upper-cased drive letter, so each letter's DriveInfo lookup runs once per process.
    /// </summary>
    private static readonly ConcurrentDictionary<char, DriveType> _driveTypeCache = [];
    /// <summary>
    /// Computed once when the type is first used; a null value never equals a drive letter below.
    /// </summary>
    private static readonly char? _rootDriveLetter = PathCommon.GetRootDriveLetter();

    public static string? GetComputerFromPath(this string path)
    {
        if (string.IsNullOrEmpty(path))
            throw new ArgumentException("Value cannot be null or empty.", nameof(path));

        // Only the first character is examined; for "\\server\share" it is a backslash, so the UNC
        // check below handles it.
        var driveLetter = char.ToUpperInvariant(path[0]);

        if (driveLetter == _rootDriveLetter)
            return null;

        if (PathCommon.IsPathUnc(path))
            return PathCommon.HostFromUncPath(path);

        var driveType = _driveTypeCache.GetOrAdd(driveLetter, letter => new DriveInfo($"{letter}:\\").DriveType);

        if (driveType == DriveType.Network)
        {
            // Example: if Z: is mapped to \\srv\data, the host is taken from that UNC path; an
            // empty mapping falls through to null.
            var mappedPath = PathCommon.GetUncPathFromMappedDrive(driveLetter);

            if (!string.IsNullOrEmpty(mappedPath))
                return PathCommon.HostFromUncPath(mappedPath);
        }

        return null;
    }

    public static string GetAppControlStatePath()
    {
        return PathCommon.GetAppDataFolderPath(true, Product.Folder);
    }

    public static string GetAppTemplatePath()
    {
        return PathCommon.GetCommonAppDataFolderPath(true, "Templates");
    }

    /// <summary>
    /// Any exception from starting the shell handler is reported as false.
    /// </summary>
    public static bool OpenWebLink(string url)
    {
        try
        {
            return OpenPath(url);
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static bool OpenPath(string path)
    {
        using var process = new Process();

        process.StartInfo.FileName = path;
        // Shell execution lets the system pick the handler for a URL, document or folder.
        process.StartInfo.UseShellExecute = true;
        return process.Start();
    }

    public static bool CmdPromptHere(string folderPath)
    {
        using var process = new Process();

        process.StartInfo.FileName = Path.Combine(Environment.SystemDirectory, "cmd.exe");
        process.StartInfo.WorkingDirectory = folderPath;
        // Shell execution must be off for StartInfo.Environment to apply; PROMPT $p$g shows the
        // current path followed by >.
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.Environment["PROMPT"] = "$p$g";
        return process.Start();
    }
}
