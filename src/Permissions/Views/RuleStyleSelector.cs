/*
 * Chooses an item container style from the item's runtime type: FolderNode items get DefaultStyle,
 * other PermissionsTreeNode items get AlternateStyle, and any other item gets null.
 */
using System.Windows;
using System.Windows.Controls;

namespace Permissions.Views
{
    public sealed class RuleStyleSelector : StyleSelector
    {
        private Style _defaultStyle;
        public Style DefaultStyle
        {
            get { return _defaultStyle; }
            set { _defaultStyle = value; }
        }
        private Style _alternateStyle;
        public Style AlternateStyle
        {
            get { return _alternateStyle; }
            set { _alternateStyle = value; }
        }
        public override Style SelectStyle(object item, DependencyObject container)
        {
            Style style;

            // FolderNode is checked first, so if it derives from PermissionsTreeNode its items
            // still get DefaultStyle.
            if (item is FolderNode)
            {
                style = this.DefaultStyle;
            }
            else if (item is PermissionsTreeNode)
            {
                style = this.AlternateStyle;
            }
            else
            {
                // Returning null means this selector picks no style for the container.
                style = null;
            }
            return style;
        }
    }
}
