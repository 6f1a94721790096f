#pragma warning disable 1591

using Telerik.Windows.Controls;

namespace Views {
    
    
    public sealed class PermissionsGridControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        internal Telerik.Windows.Controls.RadExpander SettingsExpander;
        
        
        internal PermissionsReporter.Controls.GridViewEx PrimaryGrid;
        
        
        internal PermissionsReporter.Controls.GridViewEx SecondaryGrid;
        
        private bool contentLoaded = false;
        
        public PermissionsGridControl() {
            this.InitializeComponent();
        }
        
        private void dje_z7PLRFHSAWAS47EV8DVJGF_ejd(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            Telerik.Windows.Controls.GridView.GridViewRow gridViewRow = GetClickedRow(e);
            if ((gridViewRow != null)) {
                PermissionContainerNode dataContext = gridViewRow.DataContext as PermissionContainerNode;
                if (((dataContext != null) 
                            && dataContext.AnyPermissionsNodesVisibleRecursive)) {
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<PermissionContainerNode>(dataContext);
                }
            }
        }
        
        private void dje_z2WLVL64AKYC4VQEG5S7BD_ejd(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            Telerik.Windows.Controls.GridView.GridViewRow gridViewRow = GetClickedRow(e);
            if ((gridViewRow != null)) {
                PermissionNode dataContext = gridViewRow.DataContext as PermissionNode;
                if ((dataContext != null)) {
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<PermissionNode>(dataContext);
                }
            }
        }
        
        private static Telerik.Windows.Controls.GridView.GridViewRow GetClickedRow(System.Windows.Input.MouseButtonEventArgs args) {
            System.Windows.FrameworkElement originalSource = args.OriginalSource as System.Windows.FrameworkElement;
            if ((originalSource == null)) {
                return null;
            }
            return originalSource.ParentOfType<Telerik.Windows.Controls.GridView.GridViewRow>();
        }
        
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Window wnd = System.Windows.Window.GetWindow(this);
            if ((wnd != null)) {
                wnd.Closing += this.OnWindowClosing;
            }
            PermissionsReporter.Core.Utility.LanguageUtils.IgnoreErrors(this.RestoreGridStates);
        }
        
        private void PersistGridStates() {
            int version = PermissionsReporter.Core.Utility.VersionHelper.GetMajorProductVersion();
            PermissionsReporter.Utility.GridViewPersistenceHelper helper = new PermissionsReporter.Utility.GridViewPersistenceHelper();
            PermissionsReporter.Core.Utility.LanguageUtils.IgnoreErrors(() => {
                        if ((this.PrimaryGrid != null)) {
                            this.PrimaryGrid.SortDescriptors.Clear();
                            helper.PersistObjectState(this.PrimaryGrid, (StringLookup.ux(1138993864) + version));
                        }}
            );
            PermissionsReporter.Core.Utility.LanguageUtils.IgnoreErrors(() => {
                        if ((this.SecondaryGrid != null)) {
                            this.SecondaryGrid.SortDescriptors.Clear();
                            helper.PersistObjectState(this.SecondaryGrid, (StringLookup.ux(1138993889) + version));
                        }}
            );
        }
        
        private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e) {
            this.PersistGridStates();
        }
        
        private void OnUnloaded(object sender, System.Windows.RoutedEventArgs e) {
            this.PersistGridStates();
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "5.0.10.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringLookup.ux(1138993918), System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "5.0.10.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "5.0.10.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily", Justification="Generated code.")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            ((Views.PermissionsGridControl)(target)).Unloaded += new System.Windows.RoutedEventHandler(this.OnUnloaded);
            
            ((Views.PermissionsGridControl)(target)).Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
            
            return;
            case 2:
            this.SettingsExpander = ((Telerik.Windows.Controls.RadExpander)(target));
            return;
            case 3:
            this.PrimaryGrid = ((PermissionsReporter.Controls.GridViewEx)(target));
            return;
            case 4:
            this.SecondaryGrid = ((PermissionsReporter.Controls.GridViewEx)(target));
            return;
            }
            this.contentLoaded = true;
        }
        
        private void RestoreGridStates() {
            PermissionsReporter.Utility.GridViewPersistenceHelper helper = new PermissionsReporter.Utility.GridViewPersistenceHelper();
            int version = PermissionsReporter.Core.Utility.VersionHelper.GetMajorProductVersion();
            helper.RestoreObjectState(this.PrimaryGrid, (StringLookup.ux(1138993864) + version.ToString()));
            helper.RestoreObjectState(this.SecondaryGrid, (StringLookup.ux(1138993889) + version.ToString()));
        }
    }
}

#pragma warning restore 1591
