/*
 * Holds one entry of a permission change list: what kind of change it was, the path it applies to
 * and a free-text description. Two read-only properties turn the kind into display values.
 * TypeString gives readable text taken from the enum's Description attributes. VectorChangeType
 * gives an icon key that also depends on whether the shared theme is currently dark.
 */
using System;
using System.ComponentModel;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;

namespace FolderTree
{
    public sealed class PermissionChangeItem : ObservableObject
    {
        /// <summary>
        /// Byte values 0x00 to 0x0a. The first six are folder-level changes, the next three are
        /// permission changes and the last two are group membership changes. Each Description is
        /// the text shown for that kind.
        /// </summary>
        public enum ChangeType : byte
        {
            [Description("Folder not changed")]
            FolderNoChange = 0x00,

            [Description("Folder added")]
            FolderAdded = 0x01,

            [Description("Folder removed")]
            FolderRemoved = 0x02,

            [Description("Folder inheritance added")]
            FolderInheritanceAdded = 0x03,

            [Description("Folder inheritance removed")]
            FolderInheritanceRemoved = 0x04,

            [Description("Folder owner changed")]
            FolderOwnerChanged = 0x05,

            [Description("Permission not changed")]
            PermissionNoChange = 0x06,

            [Description("Permission added")]
            PermissionAdded = 0x07,

            [Description("Permission removed")]
            PermissionRemoved = 0x08,

            [Description("Group member removed")]
            GroupMemberRemoved = 0x09,

            [Description("Group member added")]
            GroupMemberAdded = 0x0a,
        }

        private ChangeType _type;
        public ChangeType Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        private string _path = string.Empty;
        public string Path
        {
            get
            {
                return _path;
            }
            set
            {
                _path = value;
            }
        }

        private string _description = string.Empty;
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        /// <summary>
        /// EnumHelper is given the current Type and false, so the wording comes from the
        /// Description attributes above.
        /// </summary>
        public string TypeString
        {
            get
            {
                return EnumHelper.GetEnumDescription(Type, false);
            }
        }

        public string VectorChangeType
        {
            get
            {
                // The theme is read again on every get, so after a theme switch the key changes
                // only once a binding re-reads this property.
                var currentDarkMode = ThemeHost.Theme.IsDark;

                // In several arms both themes map to the same key, such as the added, removed and
                // permission-change kinds. Example: FolderInheritanceAdded gives green_triangle
                // when dark and black_triangle when light. A byte cast to ChangeType outside 0x00
                // to 0x0a reaches the default arm and throws.
                return Type switch
                {
                    ChangeType.FolderNoChange => currentDarkMode ? "white_circle" : "black_circle",
                    ChangeType.FolderAdded => currentDarkMode ? "green_circle" : "green_circle",
                    ChangeType.FolderRemoved => currentDarkMode ? "red_circle" : "red_circle",
                    ChangeType.FolderInheritanceAdded => currentDarkMode ? "green_triangle" : "black_triangle",
                    ChangeType.FolderInheritanceRemoved => currentDarkMode ? "red_triangle" : "red_triangle",
                    ChangeType.FolderOwnerChanged => currentDarkMode ? "green_diamond" : "black_diamond",
                    ChangeType.PermissionNoChange => currentDarkMode ? "white_square" : "black_square",
                    ChangeType.PermissionAdded => currentDarkMode ? "green_square" : "green_square",
                    ChangeType.PermissionRemoved => currentDarkMode ? "red_square" : "red_square",
                    ChangeType.GroupMemberRemoved => currentDarkMode ? "blue_inverted_triangle" : "red_inverted_triangle",
                    ChangeType.GroupMemberAdded => currentDarkMode ? "green_inverted_triangle" : "black_inverted_triangle",
                    _ => throw new ArgumentException(),
                };
            }
        }
    }
}
