using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PermissionsReporter.Core.Utility;

namespace PermissionsReporter.Core.Shell;

/// <summary>
/// Shell icon sizes the program asks for.
/// </summary>
public static class ShellEx
{
    public enum IconSizeEnum
    {
        /// <summary>16 x 16.</summary>
        SmallIconSize,

        /// <summary>32 x 32.</summary>
        Medium,

        /// <summary>The largest icon SHGetFileInfo gives (32 x 32).</summary>
        ExtraLargeIconSize
    }
}

/// <summary>
/// The icon Explorer shows for a file or folder, by type (the item need not exist).
/// </summary>
public static class ShellIconProvider
{
    private const uint ShgfiLargeIcon = 0x0;

    /// <summary>
    /// Throws when the shell gives no icon, so callers can fall back to another lookup.
    /// </summary>
    public static ImageSource GetShellIcon(string path, ShellEx.IconSizeEnum size, bool isFolder)
    {
        uint flags = WindowsApi.SHGFI_ICON | WindowsApi.SHGFI_USEFILEATTRIBUTES
            | (size == ShellEx.IconSizeEnum.SmallIconSize ? WindowsApi.SHGFI_SMALLICON : ShgfiLargeIcon);
        uint attributes = isFolder ? WindowsApi.FILE_ATTRIBUTE_DIRECTORY : WindowsApi.FILE_ATTRIBUTE_NORMAL;

        var info = new WindowsApi.SHFILEINFO();
        if (WindowsApi.SHGetFileInfo(path, attributes, ref info, (uint)Marshal.SizeOf(info), flags) == 0 || info.hIcon == IntPtr.Zero)
            throw new InvalidOperationException("No shell icon for " + path);

        try
        {
            BitmapSource source = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            source.Freeze();
            return source;
        }
        finally
        {
            WindowsApi.DestroyIcon(info.hIcon);
        }
    }
}
