#pragma warning disable 1591

using System.Linq;
using Telerik.Windows.Controls;

namespace Views {
    
    
    [System.Runtime.InteropServices.GuidAttribute("A8D76BFE-4BCA-4D0B-B14B-EC6E4B4DFF21")]
    public sealed class PermissionsGridWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        
        internal Telerik.Windows.Controls.RadGridView ItemsGrid;
        
        private bool contentLoaded = false;
        
        public PermissionsGridWindow() {
            this.InitializeComponent();
        }
        
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Data.ListCollectionView collectionView = this.ItemsGrid.ItemsSource as System.Windows.Data.ListCollectionView;
            if ((collectionView != null)) {
                if ((collectionView.Count > 0)) {
                    this.ItemsGrid.SelectedItem = collectionView.GetItemAt(0);
                }
            }
        }
        
        private void OnSearchPanelVisibilityChanged(object sender, Telerik.Windows.Controls.VisibilityChangedEventArgs e) {
            if ((e.NewVisibility == System.Windows.Visibility.Collapsed)) {
                ((System.Windows.Input.RoutedCommand)(Telerik.Windows.Controls.GridView.SearchPanel.GridViewSearchPanelCommands.ClearSearchValue as System.Windows.Input.RoutedUICommand))?.Execute(null, Enumerable.FirstOrDefault(this.ItemsGrid.ChildrenOfType<Telerik.Windows.Controls.GridView.GridViewSearchPanel>()));
            }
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
            System.Uri resourceLocater = new System.Uri(StringLookup.ux(1138981192), System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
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
            
            ((Views.PermissionsGridWindow)(target)).Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
            
            return;
            case 2:
            this.ItemsGrid = ((Telerik.Windows.Controls.RadGridView)(target));
            
            ((Telerik.Windows.Controls.GridView.GridViewDataControl)(this.ItemsGrid)).SearchPanelVisibilityChanged += new System.EventHandler<Telerik.Windows.Controls.VisibilityChangedEventArgs>(this.OnSearchPanelVisibilityChanged);
            
            return;
            }
            this.contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
