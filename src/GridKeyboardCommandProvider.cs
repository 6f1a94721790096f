/*
 * Extends the Telerik grid's default keyboard handling so that Space also expands row details when
 * the grid defines a row details template.
 */
using System.Windows.Input;
using Telerik.Windows.Controls.GridView;
using PermissionsReporter.Controls;
internal sealed class GridKeyboardCommandProvider: DefaultKeyboardCommandProvider {
    private GridViewEx grid;
    public GridKeyboardCommandProvider(GridViewEx grid) : base(grid) {
        this.grid = grid;
    }
    private static readonly ExpandRowDetailsCommand expandCommand = new ExpandRowDetailsCommand();
    public override IEnumerable<ICommand> ProvideCommandsForKey(Key key) {
        IEnumerable<ICommand> commands = base.ProvideCommandsForKey(key);
        // Other keys, or a grid without a template, get the base commands unchanged. Otherwise the
        // single shared expand command is appended after them.
        if (key != Key.Space || grid.RowDetailsTemplate == null) {
            return commands;
        }
        return [
            ..commands, expandCommand
        ];
    }
}
