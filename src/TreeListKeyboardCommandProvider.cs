/*
 * Extends the tree list's default keyboard handling so the Space key also yields a row-expand
 * command.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using PermissionsReporter.Code_Behind;

internal sealed class TreeListKeyboardCommandProvider : DefaultKeyboardCommandProvider
{
    public TreeListKeyboardCommandProvider(RadTreeListView greedyGridView) : base(greedyGridView)
    {
    }

    /// <summary>
    /// One static command instance is shared by every provider.
    /// </summary>
    private static readonly TreeRowExpandCommand ExpandCommand = new();

    public override IEnumerable<ICommand?> ProvideCommandsForKey(Key key)
    {
        IEnumerable<ICommand?> result = base.ProvideCommandsForKey(key);

        if (key == Key.Space)
        {
            // The expand command is added after the base commands for Space, not in place of them.
            return result.Concat(new ICommand[] { ExpandCommand });
        }

        return result;
    }
}
