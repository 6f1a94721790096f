/*
 * Finds which remote computer, if any, a file path points to, and opens paths, URLs and command
 * prompts with Process. The drive-type cache and the root drive letter are shared by all calls for
 * the life of the process.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using PermissionsReporter.Core.FileSystem;

namespace PermissionsReporter.Core.Utility
{
  public static class PathHelper
  {
    /// <summary>
    /// Drive types are cached by the path's first character exactly as given, so 'z' and 'Z' get
    /// separate entries.
    /// </summary>
    private static readonly ConcurrentDictionary<char, DriveType> driveTypes =
      new ConcurrentDictionary<char, DriveType>();

    /// <summary>
    /// The root drive letter is read once, at type initialization.
    /// </summary>
    private static readonly char? rootDriveLetter = PathCommon.GetRootDriveLetter();

    public static string GetComputerFromPath(string path)
    {
      if (string.IsNullOrEmpty(path))
        throw new System.ArgumentException("Empty or null path provided");
      if (PathCommon.IsPathUnc(path))
        return PathCommon.HostFromUncPath(path);
      char upper = char.ToUpper(path[0]);
      // The path's letter is upper-cased before this check, and a match means the path is local,
      // so null is returned.
      if (PathHelper.rootDriveLetter.HasValue && PathHelper.rootDriveLetter.Value == upper)
        return null;
      PathHelper.driveTypes.GetOrAdd(path[0], _ => new DriveInfo(path[0].ToString()).DriveType);
      // Only network drives are resolved. For example, if Z: maps to a UNC share, the host is
      // taken from that UNC path, and any other drive type returns null.
      if (PathHelper.driveTypes[path[0]] == DriveType.Network)
      {
        var uncPathFromMappedDrive = PathCommon.GetUncPathFromMappedDrive(path[0]);
        if (uncPathFromMappedDrive != null && !string.IsNullOrEmpty(uncPathFromMappedDrive))
          return PathCommon.HostFromUncPath(uncPathFromMappedDrive);
      }
      return null;
    }

    public static string GetAppControlStatePath()
    {
      return PathCommon.GetAppDataFolderPath(true, "Controls");
    }

    public static string GetAppTemplatePath()
    {
      return PathCommon.GetCommonAppDataFolderPath(true, "Templates");
    }

    public static bool OpenWebLink(string url)
    {
      try
      {
        // Any exception from starting the process is reported as false.
        return PathHelper.OpenPath(url);
      }
      catch (Exception)
      {
        return false;
      }
    }

    public static bool OpenPath(string path)
    {
      using Process process = new Process();
      process.StartInfo.FileName = path;
      // Shell execution lets URLs and documents open with their registered handler. Disposing the
      // Process object leaves the started program running.
      process.StartInfo.UseShellExecute = true;
      return process.Start();
    }

    public static bool CmdPromptHere(string folderPath)
    {
      using Process process = new Process();
      process.StartInfo.FileName = "cmd";
      process.StartInfo.WorkingDirectory = folderPath;
      // Starts cmd directly with the folder as its working directory, and does not check that the
      // folder exists first.
      process.StartInfo.UseShellExecute = false;
      return process.Start();
    }
  }
}
