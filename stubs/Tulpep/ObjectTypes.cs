// Stand-in for Tulpep.ActiveDirectoryObjectPicker (ObjectTypes, Locations): the object kinds and
// places a DirectoryObjectPickerDialog offers.
using System;

namespace Tulpep.ActiveDirectoryObjectPicker;

[Flags]
public enum ObjectTypes
{
    None = 0,
    Users = 1,
    Groups = 2,
    BuiltInGroups = 4,
    All = Users | Groups | BuiltInGroups,
}

[Flags]
public enum Locations
{
    None = 0,
    LocalComputer = 1,
    JoinedDomain = 2,
    All = LocalComputer | JoinedDomain,
}
