/*
 * Translates the four generic access bits in a FileSystemRights value into the specific file
 * rights they stand for. It combines the sets for every generic bit that is present. GenericRights
 * names the generic bits, and GenericRightsMapping gives each set as a named constant.
 */
using System.Security.AccessControl;

namespace PermissionsReporter.Core.FileSystem;

public static class FileSystemRightsHelper
{
    [Flags]
    public enum GenericRights : int
    {
        /// <summary>
        /// unchecked is needed because 0x80000000 is above int.MaxValue; as an int it is the sign
        /// bit.
        /// </summary>
        GENERIC_READ = unchecked((int)0x80000000),
        GENERIC_WRITE = unchecked((int)0x40000000),
        GENERIC_EXECUTE = unchecked((int)0x20000000),
        GENERIC_ALL = unchecked((int)0x10000000),
    }

    public enum GenericRightsMapping : int
    {
        /// <summary>
        /// Each value matches the set that MapGenericRightsToFileSystemRights adds for the same
        /// generic bit. ReadData and ListDirectory share bit 0x1, and WriteData and CreateFiles
        /// share bit 0x2.
        /// </summary>
        FILE_GENERIC_EXECUTE = (int)FileSystemRights.ExecuteFile | (int)FileSystemRights.ReadAttributes | (int)FileSystemRights.ReadPermissions | (int)FileSystemRights.Synchronize,
        FILE_GENERIC_READ = (int)FileSystemRights.ReadData | (int)FileSystemRights.ReadExtendedAttributes | (int)FileSystemRights.ReadAttributes | (int)FileSystemRights.ReadPermissions | (int)FileSystemRights.Synchronize, // i.e. 0x00120089
        FILE_GENERIC_WRITE = (int)FileSystemRights.WriteData | (int)FileSystemRights.AppendData | (int)FileSystemRights.WriteExtendedAttributes | (int)FileSystemRights.WriteAttributes | (int)FileSystemRights.ReadPermissions | (int)FileSystemRights.Synchronize, // i.e. 0x00120116
        FILE_GENERIC_ALL = (int)FileSystemRights.FullControl,
    }

    public static FileSystemRights MapGenericRightsToFileSystemRights(
        FileSystemRights originalRights)
    {
        // The result starts at zero, so it holds only rights mapped from generic bits, and other
        // bits of originalRights do not appear in it. Example: GENERIC_READ | GENERIC_EXECUTE adds
        // 0x00120021 from execute and 0x00120089 from read, giving 0x001200A9.
        FileSystemRights mappedRights = 0;

        // GENERIC_EXECUTE
        if ((originalRights & (FileSystemRights)GenericRights.GENERIC_EXECUTE) == (FileSystemRights)GenericRights.GENERIC_EXECUTE)
        {
            mappedRights |= FileSystemRights.ExecuteFile | FileSystemRights.ReadAttributes | FileSystemRights.ReadPermissions | FileSystemRights.Synchronize;
        }

        // GENERIC_READ
        if ((originalRights & (FileSystemRights)GenericRights.GENERIC_READ) == (FileSystemRights)GenericRights.GENERIC_READ)
        {
            mappedRights |= FileSystemRights.ListDirectory | FileSystemRights.ReadExtendedAttributes | FileSystemRights.ReadAttributes | FileSystemRights.ReadPermissions | FileSystemRights.Synchronize;
        }

        // GENERIC_WRITE
        if ((originalRights & (FileSystemRights)GenericRights.GENERIC_WRITE) == (FileSystemRights)GenericRights.GENERIC_WRITE)
        {
            mappedRights |= FileSystemRights.CreateFiles | FileSystemRights.AppendData | FileSystemRights.WriteExtendedAttributes | FileSystemRights.WriteAttributes | FileSystemRights.ReadPermissions | FileSystemRights.Synchronize;
        }

        // GENERIC_ALL
        if ((originalRights & (FileSystemRights)GenericRights.GENERIC_ALL) == (FileSystemRights)GenericRights.GENERIC_ALL)
        {
            mappedRights |= FileSystemRights.FullControl;
        }

        return mappedRights;
    }
}
