/*
 * Turns the generic access bits found in a FileSystemRights value into the specific file rights
 * each one stands for. Each generic bit is tested on its own, and the matching specific rights are
 * OR-ed into a fresh value, so the result is the union of all generic bits that are present.
 */
using System;
using System.Security.AccessControl;

namespace PermissionsReporter.Core.Utility
{
  public static class FileSystemRightsHelper
  {
    [Flags]
    public enum GenericRights
    {
      /// <summary>
      /// Here 0x80000000 exceeds int.MaxValue, so unchecked lets it wrap to a negative int while
      /// keeping the same bit pattern.
      /// </summary>
      GENERIC_READ = unchecked((int)0x80000000),
      GENERIC_WRITE = 0x40000000, // 1073741824
      GENERIC_EXECUTE = 0x20000000, // 536870912
      GENERIC_ALL = 0x10000000, // 268435456
    }

    public enum GenericRightsMapping
    {
      FILE_GENERIC_EXECUTE = 1179808, // 0x001200A0
      FILE_GENERIC_READ = 1179785, // 0x00120089
      FILE_GENERIC_WRITE = 1179926, // 0x00120116
      FILE_GENERIC_ALL = 2032127,
    }

    public static FileSystemRights MapGenericRightsToFileSystemRights(FileSystemRights originalRights)
    {
      // The result starts empty, and only rights derived from generic bits are added. An input
      // that holds only specific rights, such as Delete alone, returns no rights.
      var returnRights = default(FileSystemRights);
      // Worked example: the input 0xA0000000 (read plus execute) yields ExecuteFile,
      // ListDirectory, ReadExtendedAttributes, ReadAttributes, ReadPermissions and Synchronize,
      // and shared rights appear once.
      if ((originalRights & (FileSystemRights)GenericRights.GENERIC_EXECUTE) == (FileSystemRights)GenericRights.GENERIC_EXECUTE)
        returnRights |= FileSystemRights.ExecuteFile | FileSystemRights.ReadAttributes |
                        FileSystemRights.ReadPermissions | FileSystemRights.Synchronize;
      if ((originalRights & (FileSystemRights)GenericRights.GENERIC_READ) == (FileSystemRights)GenericRights.GENERIC_READ)
        returnRights |= FileSystemRights.ListDirectory | FileSystemRights.ReadExtendedAttributes |
                        FileSystemRights.ReadAttributes | FileSystemRights.ReadPermissions |
                        FileSystemRights.Synchronize;
      if ((originalRights & (FileSystemRights)GenericRights.GENERIC_WRITE) == (FileSystemRights)GenericRights.GENERIC_WRITE)
        returnRights |= FileSystemRights.CreateFiles | FileSystemRights.AppendData | FileSystemRights.WriteExtendedAttributes |
                        FileSystemRights.WriteAttributes | FileSystemRights.ReadPermissions |
                        FileSystemRights.Synchronize;
      // GENERIC_ALL maps straight to FullControl, which already covers every right added by the
      // branches above.
      if ((originalRights & (FileSystemRights)GenericRights.GENERIC_ALL) == (FileSystemRights)GenericRights.GENERIC_ALL)
        returnRights |= FileSystemRights.FullControl;
      return returnRights;
    }
   }
}
