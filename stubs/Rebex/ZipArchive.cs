// Stand-in for Rebex ZIP (Rebex.IO.Compression.ZipArchive, ArchiveOpenMode): writes a new .zip through
// System.IO.Compression.
using System;
using System.IO;

using Bcl = System.IO.Compression;

namespace Rebex.IO.Compression;

/// <summary>
/// How an archive is opened. Only Create is used: a new archive, replacing any file at the path.
/// </summary>
public enum ArchiveOpenMode
{
    Create,
}

/// <summary>
/// A zip archive opened for writing. Entries are written as they are added; Dispose finishes the
/// central directory and closes the file, so the archive is complete only after Dispose.
/// </summary>
public sealed class ZipArchive : IDisposable
{
    private readonly FileStream _stream;
    private readonly Bcl.ZipArchive _archive;

    public ZipArchive(string archivePath, ArchiveOpenMode mode)
    {
        ArgumentException.ThrowIfNullOrEmpty(archivePath);
        if (mode != ArchiveOpenMode.Create)
        {
            throw new ArgumentOutOfRangeException(nameof(mode));
        }

        // FileMode.Create overwrites an archive left behind by an earlier run (callers reuse fixed
        // temp names); ZipFile.Open(..., Create) would throw instead.
        _stream = new FileStream(archivePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
        _archive = new Bcl.ZipArchive(_stream, Bcl.ZipArchiveMode.Create, leaveOpen: false);
    }

    /// <summary>
    /// Adds one file under the given entry name (callers pass the bare file name).
    /// </summary>
    /// <returns>The number of bytes read from the source file.</returns>
    public long AddFile(string sourcePath, string targetPath)
    {
        ArgumentException.ThrowIfNullOrEmpty(sourcePath);
        string entryName = string.IsNullOrEmpty(targetPath) ? Path.GetFileName(sourcePath) : targetPath.Replace('\\', '/');
        Bcl.ZipFileExtensions.CreateEntryFromFile(_archive, sourcePath, entryName, Bcl.CompressionLevel.Optimal);
        return new FileInfo(sourcePath).Length;
    }

    public void Dispose()
    {
        _archive.Dispose();
        _stream.Dispose();
    }
}
