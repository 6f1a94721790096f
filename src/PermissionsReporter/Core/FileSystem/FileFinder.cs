using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using PermissionsReporter.Core.NativeMethods;

namespace PermissionsReporter.Core.FileSystem;

/// <summary>
/// Walks the entries of a folder with FindFirstFileEx/FindNextFile and exposes the current entry's
/// name, size, time, attributes and reparse tag without opening the entry itself.
/// </summary>
public sealed class FileFinder : IDisposable
{
    private const int FindExInfoBasic = 1;
    private const int FindExSearchNameMatch = 0;
    private const int FindFirstExLargeFetch = 2;

    private SafeFindHandle? _handle;
    private NativeWin32FindFileData _data;

    /// <summary>
    /// Reads the entry of one file or folder (not its contents). A drive or share root, which
    /// FindFirstFile cannot return, is read through the managed file system information instead.
    /// </summary>
    public static FileFinder FromFilePath(string path)
    {
        var finder = new FileFinder();
        string whacked = path.GetWhackedPath();
        bool isRoot = string.Equals(Path.GetPathRoot(whacked)?.GetWhackedPath(), whacked, StringComparison.OrdinalIgnoreCase);
        if (!isRoot && finder.FindFile(PathCommon.GetUnWhackedPath(path)))
            return finder;

        FileSystemInfo info = Directory.Exists(path) ? new DirectoryInfo(path) : new FileInfo(path);
        if (info.Exists)
        {
            finder._data.Attributes = info.Attributes;
            long ticks = info.LastWriteTimeUtc.ToFileTimeUtc();
            finder._data.LastWriteTime.dwLowDateTime = (int)(ticks & 0xFFFFFFFF);
            finder._data.LastWriteTime.dwHighDateTime = (int)(ticks >> 32);
            finder._data.FileName = PathCommon.GetFileName(path);
        }

        return finder;
    }

    /// <summary>
    /// Starts a search; false when nothing matches or the folder cannot be read.
    /// </summary>
    public bool FindFile(string pattern)
    {
        _handle?.Dispose();
        _handle = FindFirstFileEx(PathCommon.GetLongPath(pattern), FindExInfoBasic, out _data, FindExSearchNameMatch,
            IntPtr.Zero, FindFirstExLargeFetch);
        return !_handle.IsInvalid;
    }

    /// <summary>
    /// Moves to the next entry of the search; false at the end.
    /// </summary>
    public bool FindNext()
    {
        return _handle != null && !_handle.IsInvalid && FindNextFile(_handle, out _data);
    }

    public string FileName => _data.FileName ?? string.Empty;
    public string Ext => Path.GetExtension(FileName);
    public bool IsNameEmpty => string.IsNullOrEmpty(_data.FileName);
    public bool IsDots => FileName is "." or "..";
    public FileAttributes Attributes => _data.Attributes;
    public bool IsFolder => HasAttribute(FileAttributes.Directory);
    public bool IsHidden => HasAttribute(FileAttributes.Hidden);
    public bool IsSystem => HasAttribute(FileAttributes.System);
    public bool IsTemporary => HasAttribute(FileAttributes.Temporary);
    public bool IsReparsePoint => HasAttribute(FileAttributes.ReparsePoint);
    public long FileSize => ((long)_data.FileSizeHigh << 32) | _data.FileSizeLow;

    public DateTime LastMod =>
        DateTime.FromFileTime(((long)(uint)_data.LastWriteTime.dwHighDateTime << 32) | (uint)_data.LastWriteTime.dwLowDateTime);

    /// <summary>
    /// The reparse tag is only meaningful for an entry with the reparse point attribute.
    /// </summary>
    public ReparsePointTag ReparseTag => IsReparsePoint ? _data.ReparsePointTag : ReparsePointTag.None;
    public bool IsReparseDfs => ReparseTag == ReparsePointTag.Dfs;
    public bool IsReparseWci => ReparseTag is ReparsePointTag.Wci or ReparsePointTag.Wci1;
    public bool IsReparseProjFS => ReparseTag == ReparsePointTag.ProjFs;
    public bool IsReparseMountPointOrSymLink => ReparseTag is ReparsePointTag.MountPoint or ReparsePointTag.SymLink;

    public void Dispose()
    {
        _handle?.Dispose();
        _handle = null;
    }

    private bool HasAttribute(FileAttributes attribute) => (_data.Attributes & attribute) == attribute;

    [DllImport("kernel32.dll", EntryPoint = "FindFirstFileExW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern SafeFindHandle FindFirstFileEx(string lpFileName, int fInfoLevelId, out NativeWin32FindFileData lpFindFileData,
        int fSearchOp, IntPtr lpSearchFilter, int dwAdditionalFlags);

    [DllImport("kernel32.dll", EntryPoint = "FindNextFileW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool FindNextFile(SafeFindHandle hFindFile, out NativeWin32FindFileData lpFindFileData);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool FindClose(IntPtr hFindFile);

    private sealed class SafeFindHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeFindHandle() : base(true)
        {
        }

        protected override bool ReleaseHandle() => FindClose(handle);
    }
}
