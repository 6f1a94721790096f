/*
 * A grid view of permission tree items whose rows can be sorted, filtered, copied to the clipboard
 * and refilled with or without group members. The constructor loads the markup and then registers
 * three handlers on the default WeakReferenceMessenger. Context-menu clicks and
 * CommandRequestMessage both pass through ExecuteCommand, which copies account fields, rewrites
 * the filters managed by FilterManager and broadcasts a CommandMessage, or forwards unknown
 * commands as UnhandledCommandMessage. Sorting does not use the grid's own sort: ReportContext
 * reorders its items using getters compiled once into PropertyGetters, and the grid is then
 * refilled. SaveGridState and RestoreGridState store the grid layout under a key built from the
 * same index.
 */
#pragma warning disable CS1591

namespace Views {
    public sealed class AccountPermissionsView : global::System.Windows.Controls.UserControl, global::System.Windows.Markup.IComponentConnector {
        
        internal global::Views.AccountPermissionsView RootView;
        
        internal global::PermissionsReporter.Controls.GridViewEx AccountGrid;
        
        internal global::Telerik.Windows.Controls.RadToggleSwitchButton GroupMembersToggle;
        
        private bool contentLoaded;
        
        public AccountPermissionsView() {
            this.InitializeComponent();
            this.RegisterMessages();
        }
        
        /// <summary>
        /// Built once for the type, keyed by property name with ordinal (case-sensitive)
        /// comparison, and shared by every instance.
        /// </summary>
        private static readonly global::System.Collections.Generic.Dictionary<string, global::System.Func<PermissionsTreeItem, object>> PropertyGetters = BuildPropertyGetters();
        
        /// <summary>
        /// The sort descriptors are cleared before saving, so the stored layout never holds a sort.
        /// The key is a fixed prefix followed by the index, so index 2 ends in "2", and
        /// RestoreGridState must be given the same index to find it.
        /// </summary>
        public void SaveGridState(global::PermissionsReporter.Utility.GridViewPersistenceHelper persistenceHelper, int index) {
            if ((this.AccountGrid != null)) {
                ((global::System.Collections.ObjectModel.Collection<global::Telerik.Windows.Data.ISortDescriptor>)(this.AccountGrid.SortDescriptors)).Clear();
                persistenceHelper.PersistObjectState(this.AccountGrid, (StringLookup.Get(-225769475) + index.ToString()));
            }
        }
        
        public void RestoreGridState(global::PermissionsReporter.Utility.GridViewPersistenceHelper persistenceHelper, int index) {
            if ((this.AccountGrid != null)) {
                persistenceHelper.RestoreObjectState(this.AccountGrid, (StringLookup.Get(-225769475) + index.ToString()));
            }
        }
        
        /// <summary>
        /// handled starts true, so a recognised command that throws is still treated as handled:
        /// the error message is shown and no UnhandledCommandMessage is sent. OutOfMemoryException
        /// is excluded from the filter and propagates to the caller.
        /// </summary>
        private static void ExecuteCommand(PermissionsTreeItem item, string command) {
            bool handled = true;
            try {
                if ((command == StringLookup.Get(-225769516))) {
                    global::System.Windows.Clipboard.SetText(item.GetAccount().SidString);
                }
                else if ((command == StringLookup.Get(-225770458))) {
                    global::System.Windows.Clipboard.SetText(item.GetAccount().AccountName);
                }
                else if ((command == StringLookup.Get(-225770440))) {
                    global::System.Windows.Clipboard.SetText(item.GetAccount().DisplayName);
                }
                else if ((command == StringLookup.Get(-225770396))) {
                    global::System.Windows.Clipboard.SetText(item.BuildDescriptionText(true));
                }
                else if ((command == StringLookup.Get(-225770478))) {
                    // This SID command clears every filter before adding one, so it replaces the
                    // current filter; the next branch adds the SID on top of the existing filters.
                    FilterManager.GetFilters().Clear();
                    FilterManager.AddSidFilter(item.SidString);
                    global::CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<CommandMessage>(global::CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new CommandMessage(StringLookup.Get(-225746514)));
                }
                else if ((command == StringLookup.Get(-225770432))) {
                    FilterManager.AddSidFilter(item.SidString);
                    global::CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<CommandMessage>(global::CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new CommandMessage(StringLookup.Get(-225746514)));
                }
                else if ((command == StringLookup.Get(-225770415))) {
                    // The account-name commands work the same way: this one replaces all filters
                    // and the next one adds to them. All four filter commands send the same
                    // CommandMessage afterwards.
                    FilterManager.GetFilters().Clear();
                    FilterManager.AddAccountFilter(item.AccountName);
                    global::CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<CommandMessage>(global::CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new CommandMessage(StringLookup.Get(-225746514)));
                }
                else if ((command == StringLookup.Get(-225770321))) {
                    FilterManager.AddAccountFilter(item.AccountName);
                    global::CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<CommandMessage>(global::CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new CommandMessage(StringLookup.Get(-225746514)));
                }
                else {
                    handled = false;
                }
            }
            catch (global::System.Exception exception) when (!((exception is global::System.OutOfMemoryException))) {
                ErrorFallback.Show(exception.Message, null);
            }
            // Unknown commands, including a null one from a menu item without a parameter, are
            // forwarded together with the item's parent.
            if ((handled == false)) {
                global::CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<UnhandledCommandMessage>(global::CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new UnhandledCommandMessage(item.Parent, command));
            }
        }
        
        /// <summary>
        /// For each public readable property without index parameters, compiles a getter of the
        /// form item =&gt; (object)item.Property, which boxes value-type results. Any property the
        /// expression builder rejects is caught and skipped, so it has no getter and its column
        /// falls back to the grid's own sort. If two properties share a name, the indexer keeps the
        /// one that comes last.
        /// </summary>
        private static global::System.Collections.Generic.Dictionary<string, global::System.Func<PermissionsTreeItem, object>> BuildPropertyGetters() {
            global::System.Collections.Generic.Dictionary<string, global::System.Func<PermissionsTreeItem, object>> getters = new global::System.Collections.Generic.Dictionary<string, global::System.Func<PermissionsTreeItem, object>>(global::System.StringComparer.Ordinal);
            global::System.Linq.Expressions.ParameterExpression parameter = global::System.Linq.Expressions.Expression.Parameter(typeof(PermissionsTreeItem), StringLookup.Get(-225769559));
            foreach (global::System.Reflection.PropertyInfo property in typeof(PermissionsTreeItem).GetProperties()) {
                if (((property.GetIndexParameters().Length == 0) 
                            && property.CanRead)) {
                    try {
                        global::System.Linq.Expressions.Expression<global::System.Func<PermissionsTreeItem, object>> lambda = global::System.Linq.Expressions.Expression.Lambda<global::System.Func<PermissionsTreeItem, object>>(global::System.Linq.Expressions.Expression.Convert(global::System.Linq.Expressions.Expression.Property(parameter, property), typeof(object)), new global::System.Linq.Expressions.ParameterExpression[] {
                                    parameter});
                        getters[property.Name] = lambda.Compile();
                    }
                    catch {
                    }
                }
            }
            return getters;
        }
        
        private void OnGridSorting(object sender, global::Telerik.Windows.Controls.GridViewSortingEventArgs args) {
            global::Telerik.Windows.Controls.GridViewDataColumn column = (args.Column as global::Telerik.Windows.Controls.GridViewDataColumn);
            if ((column == null)) {
                return;
            }
            string memberName = column.GetDataMemberName();
            global::System.Func<PermissionsTreeItem, object> getter;
            // Returning here without setting Cancel lets the grid sort such a column itself.
            if ((PropertyGetters.TryGetValue(memberName, out getter) == false)) {
                return;
            }
            // Cycles None → Ascending → Descending → None. SortItems receives false only when the
            // cycle starts from None and true for the other two steps.
            switch (args.OldSortingState) {
            case global::Telerik.Windows.Controls.SortingState.Descending:
                args.NewSortingState = global::Telerik.Windows.Controls.SortingState.None;
                ReportContext.GetInstance().SortItems(getter, true);
                break;
            case global::Telerik.Windows.Controls.SortingState.None:
                args.NewSortingState = global::Telerik.Windows.Controls.SortingState.Ascending;
                ReportContext.GetInstance().SortItems(getter, false);
                break;
            case global::Telerik.Windows.Controls.SortingState.Ascending:
                args.NewSortingState = global::Telerik.Windows.Controls.SortingState.Descending;
                ReportContext.GetInstance().SortItems(getter, true);
                break;
            default:
                // Any other SortingState value throws.
                throw new global::System.ComponentModel.InvalidEnumArgumentException();
            }
            // The grid is refilled with expanded items only when the group-members toggle is on.
            this.AccountGrid.ResetItemsSource((this.GroupMembersToggle.IsChecked.GetValueOrDefault()
                            ? ReportContext.GetInstance().GetExpandedItems()
                            : ReportContext.GetInstance().GetItems()));
            global::PermissionsReporter.Core.Utility.MemoryManagement.FlushMemory();
            // Cancelling stops the grid from reordering rows itself, so the row order comes from
            // the refilled ReportContext items.
            args.Cancel = true;
        }
        
        /// <summary>
        /// Each handler is registered with this control as recipient. The CommandRequestMessage
        /// lambda ignores the recipient and calls the static ExecuteCommand with the message's
        /// item.
        /// </summary>
        private void RegisterMessages() {
            global::CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Register<CommandRequestMessage>(global::CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, this, (global::System.Object recipient, CommandRequestMessage message) => {
                ExecuteCommand(message.Item, message.Command);
                return;
            });
            global::CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Register<GroupMembersToggleMessage>(global::CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, this, new global::CommunityToolkit.Mvvm.Messaging.MessageHandler<object, GroupMembersToggleMessage>(this.OnGroupMembersToggled));
            global::CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Register<CommandMessage>(global::CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, this, new global::CommunityToolkit.Mvvm.Messaging.MessageHandler<object, CommandMessage>(this.OnCommandMessage));
        }
        
        private void ReloadItems(bool includeGroupMembers) {
            // The BusyScope is disposed when the block ends, even when the refill throws.
            using (BusyScope busyScope = new BusyScope()) {
                this.AccountGrid.ResetItemsSource((includeGroupMembers
                                ? ReportContext.GetInstance().GetExpandedItems()
                                : ReportContext.GetInstance().GetItems()));
            }
        }
        
        private void ClearItems() {
            this.AccountGrid.ClearItemSource();
        }
        
        /// <summary>
        /// A right-click on a column header closes the menu at once. A right-click on a row selects
        /// that row, so the ItemClick handler attached in Connect acts on the clicked row and not
        /// on the one selected earlier.
        /// </summary>
        private void OnContextMenuOpened(object sender, global::System.Windows.RoutedEventArgs args) {
            global::Telerik.Windows.Controls.RadContextMenu contextMenu = (sender as global::Telerik.Windows.Controls.RadContextMenu);
            if ((contextMenu == null)) {
                return;
            }
            if ((contextMenu.GetClickedElement<global::Telerik.Windows.Controls.GridView.GridViewHeaderCell>() != null)) {
                contextMenu.IsOpen = false;
                return;
            }
            global::Telerik.Windows.Controls.GridView.GridViewRow row = contextMenu.GetClickedElement<global::Telerik.Windows.Controls.GridView.GridViewRow>();
            global::Telerik.Windows.Controls.RadGridView gridView = ((row != null)
                        ? global::Telerik.Windows.Controls.ParentOfTypeExtensions.GetVisualParent<global::Telerik.Windows.Controls.RadGridView>(row)
                        : null);
            if ((gridView != null)) {
                // row cannot be null at this point, because gridView is found only through a
                // non-null row.
                gridView.SelectedItem = ((global::Telerik.Windows.Controls.RadRowItem)(row))?.Item;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.12.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            global::System.Uri resourceLocator = new global::System.Uri(StringLookup.Get(-225770368), global::System.UriKind.Relative);
            global::System.Windows.Application.LoadComponent(this, resourceLocator);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.12.0")]
        internal global::System.Delegate CreateHandlerDelegate(global::System.Type delegateType, string handler) {
            return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.12.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            // Ids 1, 3 and 4 store elements in fields; id 2 is the context menu, which gets both
            // its ItemClick handler and its Opened handler.
            switch (connectionId) {
            case 1:
                this.RootView = ((global::Views.AccountPermissionsView)(target));
                return;
            case 2:
                ((global::Telerik.Windows.Controls.RadContextMenu)(target)).ItemClick += new global::Telerik.Windows.RadRoutedEventHandler((global::System.Object sender, global::Telerik.Windows.RadRoutedEventArgs args) => {
                    // Only a selected item that is a PermissionNode triggers a command; with any
                    // other selection the click does nothing.
                    PermissionNode selectedNode = (this.AccountGrid.SelectedItem as PermissionNode);
                    if ((selectedNode != null)) {
                        global::Telerik.Windows.Controls.RadMenuItem menuItem = (args.OriginalSource as global::Telerik.Windows.Controls.RadMenuItem);
                        if ((menuItem != null)) {
                            // The CommandParameter is cast, not tested: a non-string parameter
                            // throws InvalidCastException, and a null one reaches ExecuteCommand
                            // as an unknown command.
                            ExecuteCommand(selectedNode, ((string)(menuItem.CommandParameter)));
                        }
                    }
                    return;
                });
                ((global::Telerik.Windows.Controls.RadContextMenu)(target)).Opened += new global::System.Windows.RoutedEventHandler(this.OnContextMenuOpened);
                return;
            case 3:
                this.AccountGrid = ((global::PermissionsReporter.Controls.GridViewEx)(target));
                return;
            case 4:
                this.GroupMembersToggle = ((global::Telerik.Windows.Controls.RadToggleSwitchButton)(target));
                return;
            default:
                this.contentLoaded = true;
                return;
            }
        }

        private void OnGroupMembersToggled(object recipient, GroupMembersToggleMessage message) {
            // A value carried in the message takes priority; when it is null, the toggle's current
            // state decides, and an indeterminate toggle counts as off.
            if ((message.IncludeGroupMembers != null)) {
                this.ReloadItems(((bool)(message.IncludeGroupMembers)));
                return;
            }
            this.ReloadItems(this.GroupMembersToggle.IsChecked.GetValueOrDefault());
        }

        private void OnCommandMessage(object recipient, CommandMessage message) {
            // Only this one command clears the grid; every other CommandMessage is ignored by this
            // view.
            if ((message.Command == StringLookup.Get(-225770292))) {
                this.ClearItems();
            }
        }
    }
}
