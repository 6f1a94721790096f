using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace PermissionsReporter.Core.FileSystem;

/// <summary>
/// Path helpers shared by the program: long-path and UNC forms, and the program's data folders.
/// </summary>
public static class PathCommon
{
    private const string LongPathPrefix = @"\\?\";
    private const string LongUncPrefix = @"\\?\UNC\";

    [DllImport("mpr.dll", EntryPoint = "WNetGetConnectionW", CharSet = CharSet.Unicode)]
    private static extern int WNetGetConnection(string lpLocalName, StringBuilder lpRemoteName, ref int lpnLength);

    /// <summary>
    /// Gives the \\?\ form of a drive or UNC path, so native calls accept paths longer than
    /// MAX_PATH. Paths already in that form, and paths of any other form, are returned unchanged.
    /// </summary>
    public static string GetLongPath(string path)
    {
        if (string.IsNullOrEmpty(path) || path.StartsWith(LongPathPrefix, StringComparison.Ordinal))
            return path;

        if (IsPathUnc(path))
            return LongUncPrefix + path.Substring(2);

        if (path.Length >= 3 && char.IsAsciiLetter(path[0]) && path[1] == ':' && path[2] == '\\')
            return LongPathPrefix + path;

        return path;
    }

    /// <summary>
    /// True for \\server\share paths, in plain or \\?\UNC\ form.
    /// </summary>
    public static bool IsPathUnc(this string path)
    {
        if (string.IsNullOrEmpty(path))
            return false;

        if (path.StartsWith(LongUncPrefix, StringComparison.OrdinalIgnoreCase))
            return true;

        return path.StartsWith(@"\\", StringComparison.Ordinal)
            && !path.StartsWith(LongPathPrefix, StringComparison.Ordinal)
            && !path.StartsWith(@"\\.\", StringComparison.Ordinal);
    }

    /// <summary>
    /// The path with one trailing separator ("C:\Data" gives "C:\Data\"); null and empty stay as
    /// they are.
    /// </summary>
    public static string GetWhackedPath(this string path)
    {
        if (string.IsNullOrEmpty(path) || path.EndsWith(PathConstants.DirectorySeparatorChar))
            return path;

        return path + PathConstants.DirectorySeparatorChar;
    }

    /// <summary>
    /// The path without trailing separators ("C:\" gives "C:", "\\srv\share\" gives "\\srv\share").
    /// </summary>
    public static string GetUnWhackedPath(string path)
    {
        return string.IsNullOrEmpty(path) ? path : path.TrimEnd(PathConstants.DirectorySeparatorChar);
    }

    /// <summary>
    /// The last segment of a path, ignoring a trailing separator ("C:\Data\Sub\" gives "Sub").
    /// </summary>
    public static string GetFileName(string path)
    {
        string trimmed = GetUnWhackedPath(path);
        if (string.IsNullOrEmpty(trimmed))
            return trimmed;

        int separator = trimmed.LastIndexOf(PathConstants.DirectorySeparatorChar);
        return separator < 0 ? trimmed : trimmed.Substring(separator + 1);
    }

    /// <summary>
    /// A computer name without the leading backslashes of its UNC form ("\\server" gives "server").
    /// </summary>
    public static string StripUncPrexix(string name)
    {
        return string.IsNullOrEmpty(name) ? name : name.TrimStart(PathConstants.DirectorySeparatorChar);
    }

    /// <summary>
    /// The server part of a UNC path: "\\server\share\folder" gives "server".
    /// </summary>
    public static string HostFromUncPath(string path)
    {
        string rest = path.StartsWith(LongUncPrefix, StringComparison.OrdinalIgnoreCase)
            ? path.Substring(LongUncPrefix.Length)
            : path.TrimStart('\\');
        int end = rest.IndexOf('\\');
        return end < 0 ? rest : rest.Substring(0, end);
    }

    /// <summary>
    /// The upper-case letter of the drive Windows runs from; null where there is none.
    /// </summary>
    public static char? GetRootDriveLetter()
    {
        string root = Path.GetPathRoot(Environment.SystemDirectory);
        return !string.IsNullOrEmpty(root) && root.Length >= 2 && root[1] == ':' ? char.ToUpperInvariant(root[0]) : null;
    }

    /// <summary>
    /// The UNC path a network drive letter is mapped to; null if the letter is not mapped.
    /// </summary>
    public static string GetUncPathFromMappedDrive(char driveLetter)
    {
        int length = 1024;
        var remoteName = new StringBuilder(length);
        return WNetGetConnection($"{driveLetter}:", remoteName, ref length) == 0 ? remoteName.ToString() : null;
    }

    public static string GetAppDataFolderPath(bool create = false, string subFolder = null)
    {
        return GetDataFolderPath(Environment.SpecialFolder.ApplicationData, create, subFolder);
    }

    public static string GetCommonAppDataFolderPath(bool create = false, string subFolder = null)
    {
        return GetDataFolderPath(Environment.SpecialFolder.CommonApplicationData, create, subFolder);
    }

    public static bool GetFileExistsLong(string path)
    {
        return File.Exists(GetLongPath(path));
    }

    /// <summary>
    /// Deletes a file, long paths included. A missing file gives false when
    /// <paramref name="ignoreMissing"/> is set, else FileNotFoundException.
    /// </summary>
    public static bool DeleteFilePathLong(string path, bool ignoreMissing)
    {
        string longPath = GetLongPath(path);
        if (!File.Exists(longPath))
        {
            if (ignoreMissing)
                return false;
            throw new FileNotFoundException(null, path);
        }

        File.Delete(longPath);
        return true;
    }

    private static string GetDataFolderPath(Environment.SpecialFolder folder, bool create, string subFolder)
    {
        string path = Path.Combine(Environment.GetFolderPath(folder), Product.Folder);
        if (!string.IsNullOrEmpty(subFolder))
            path = Path.Combine(path, subFolder);

        if (create)
            Directory.CreateDirectory(path);

        return path;
    }
}
