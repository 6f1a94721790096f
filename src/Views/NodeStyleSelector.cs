/*
 * Chooses a container style by the runtime type of the tree item. FolderNode gets DefaultStyle,
 * PermissionsNode gets LeafStyle, and GroupNode gets ContainerStyle. Any other item gets null, and
 * the type checks run in that order.
 */
using System.Windows;
using System.Windows.Controls;

namespace Views;

public sealed class NodeStyleSelector : StyleSelector
{
    /// <summary>
    /// These fields are null until the properties are set, typically from markup; an unset style
    /// makes SelectStyle return null for that item type.
    /// </summary>
    private Style defaultStyle;
    private Style leafStyle;
    private Style containerStyle;

    public Style DefaultStyle
    {
        get
        {
            return defaultStyle;
        }
        set
        {
            defaultStyle = value;
        }
    }

    public Style LeafStyle
    {
        get
        {
            return leafStyle;
        }
        set
        {
            leafStyle = value;
        }
    }

    public Style ContainerStyle
    {
        get
        {
            return containerStyle;
        }
        set
        {
            containerStyle = value;
        }
    }

    public override Style SelectStyle(object item, DependencyObject container)
    {
        Style? style;
        if (item is FolderNode)
        {
            style = DefaultStyle;
        }
        else if (item is PermissionsNode)
        {
            style = LeafStyle;
        }
        else if (item is GroupNode)
        {
            style = ContainerStyle;
        }
        else
        {
            style = null;
        }
        return style;
    }
}
