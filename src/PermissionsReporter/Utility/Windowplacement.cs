/*
 * Holds a window's placement in sequential layout, matching the field order of the Win32
 * WINDOWPLACEMENT structure for native interop.
 */
using System;
using System.Runtime.InteropServices;

namespace PermissionsReporter.Utility;

[StructLayout(LayoutKind.Sequential)]
[Serializable]
public struct Windowplacement
{
    public int length;
    public int flags;
    public int showCmd;
    public POINT minPosition;
    public POINT maxPosition;
    public RECT normalPosition;
}
