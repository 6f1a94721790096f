/*
 * Picks a row style from the item's type: FolderNode, PermissionNode and GroupMember get
 * NodeStyle, GroupStyle and ItemStyle, and any other item gets null.
 */
using System.Windows;
using System.Windows.Controls;

namespace Views;

public sealed class RowStyleSelector : StyleSelector
{
    public Style? NodeStyle { get; set; }

    public Style? GroupStyle { get; set; }

    public Style? ItemStyle { get; set; }

    public override Style? SelectStyle(object item, DependencyObject container)
    {
        return item switch
        {
            FolderNode => NodeStyle,
            PermissionNode => GroupStyle,
            GroupMember => ItemStyle,
            _ => null
        };
    }
}
