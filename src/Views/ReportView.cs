/*
 * Code-behind for the report view that connects app-wide command messages and the host's key and
 * layout-persistence calls to its grid layout and filter controls. Messages arrive through the
 * weak-reference messenger, so the subscription does not keep the view alive.
 */
using System.Windows;
using System.Windows.Input;

using CommunityToolkit.Mvvm.Messaging;

using PermissionsReporter.Utility;

namespace Views
{
    public sealed partial class ReportView
    {
        public ReportView()
        {
            InitializeComponent();
            RegisterMessageHandlers();
        }

        private void RegisterMessageHandlers()
        {
            IMessenger messenger = WeakReferenceMessenger.Default;
            // Two command strings lead to a filter refresh and one to a reset; any other command
            // returns without effect.
            MessageHandler<object, CommandMessage> handler = delegate (object recipient, CommandMessage message)
            {
                string text = message.Command;
                if (!(text == StringLookup.Get(-225769937)))
                {
                    if (!(text == StringLookup.Get(-225769926)))
                    {
                        if (!(text == StringLookup.Get(-225769972)))
                        {
                            // Reached only when the command matches none of the three strings.
                            return;
                        }
                    }
                    else
                    {
                        Filters.ResetFilters();
                        return;
                    }
                }
                // Reached when the command matches the first or the third string.
                Filters.RefreshFilters();
            };
            IMessengerExtensions.Register<CommandMessage>(messenger, this, handler);
        }

        public void ForwardKeyDown(KeyEventArgs e)
        {
            Filters.HandleKeyDown(e);
        }
        /// <summary>
        /// Grid layout is restored before the filter state, and saving below follows the same
        /// order.
        /// </summary>
        public void RestoreGridState(GridViewPersistenceHelper e, int index)
        {
            GridLayout.RestoreGridState(e, index);
            Filters.RestoreState();
        }
        public void SaveGridState(GridViewPersistenceHelper e, int index)
        {
            GridLayout.SaveGridState(e, index);
            Filters.SaveState();
        }
    }
}
