/*
 * A user control that lets the user pick a project from a list inside a split button and closes
 * its drop-downs when one of its menu items is clicked. InitializeComponent loads the markup once,
 * and the markup loader then calls Connect with each connection id to store the split button and
 * list box in fields and attach the mouse-up and click handlers. Choosing a project name closes
 * the split button and passes the name to the view model's LoadProjectCommand, which is read from
 * the DataContext.
 */
#pragma warning disable CS1591

namespace Views {
    public sealed class ProjectPickerView : global::System.Windows.Controls.UserControl, global::System.Windows.Markup.IComponentConnector {
        
        internal global::Telerik.Windows.Controls.RadSplitButton ProjectSplitButton;
        
        internal global::Telerik.Windows.Controls.RadListBox ProjectListBox;
        
        /// <summary>
        /// Set before the markup loads, so a second InitializeComponent call returns early and does
        /// not load the markup again.
        /// </summary>
        private bool contentLoaded;
        
        public ProjectPickerView() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// The DataContext must be a MainViewModel or the cast throws InvalidCastException; a null
        /// DataContext returns null, and the Execute call in OnProjectListMouseUp then throws
        /// NullReferenceException.
        /// </summary>
        private MainViewModel GetViewModel() {
            return ((MainViewModel)(this.DataContext));
        }
        
        /// <summary>
        /// Runs on mouse-up rather than on a selection change, so clicking the name that is already
        /// selected loads it again. The split button is closed before the name is checked, so it
        /// closes even when nothing is loaded.
        /// </summary>
        private void OnProjectListMouseUp(object sender, global::System.Windows.Input.MouseButtonEventArgs args) {
            this.ProjectSplitButton.IsOpen = false;
            // A selected value that is not a string becomes null here and is then skipped like an
            // empty name.
            string projectName = (((global::Telerik.Windows.Controls.Primitives.ItemsControlSelector)(this.ProjectListBox)).SelectedValue as string);
            if ((string.IsNullOrEmpty(projectName) == false)) {
                this.GetViewModel().LoadProjectCommand.Execute(projectName);
            }
        }
        
        /// <summary>
        /// The nearest RadDropDownButton ancestor is tried first, and the split button is looked up
        /// only when no open drop-down button is found. For example, an item inside a closed
        /// drop-down button that sits in an open split button closes the split button.
        /// </summary>
        private void OnMenuItemClick(object sender, global::Telerik.Windows.RadRoutedEventArgs args) {
            global::Telerik.Windows.Controls.RadMenuItem menuItem = (sender as global::Telerik.Windows.Controls.RadMenuItem);
            if ((menuItem != null)) {
                global::Telerik.Windows.Controls.RadDropDownButton dropDownButton = global::Telerik.Windows.Controls.ParentOfTypeExtensions.ParentOfType<global::Telerik.Windows.Controls.RadDropDownButton>(menuItem);
                if (((dropDownButton != null) 
                            && (dropDownButton.IsOpen == true))) {
                    dropDownButton.IsOpen = false;
                }
                else {
                    global::Telerik.Windows.Controls.RadSplitButton splitButton = global::Telerik.Windows.Controls.ParentOfTypeExtensions.ParentOfType<global::Telerik.Windows.Controls.RadSplitButton>(menuItem);
                    if (((splitButton != null) 
                                && (splitButton.IsOpen == true))) {
                        splitButton.IsOpen = false;
                    }
                }
            }
            // Set for every sender, including one that is not a menu item, so the click never
            // travels on to parent elements.
            args.Handled = true;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.12.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            global::System.Uri resourceLocator = new global::System.Uri(StringLookup.Get(-225769760), global::System.UriKind.Relative);
            global::System.Windows.Application.LoadComponent(this, resourceLocator);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.12.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            // Ids 1 and 2 store elements in fields; ids 3 to 7 are menu items that all share
            // OnMenuItemClick.
            switch (connectionId) {
            case 1:
                this.ProjectSplitButton = ((global::Telerik.Windows.Controls.RadSplitButton)(target));
                return;
            case 2:
                this.ProjectListBox = ((global::Telerik.Windows.Controls.RadListBox)(target));
                this.ProjectListBox.MouseLeftButtonUp += new global::System.Windows.Input.MouseButtonEventHandler(this.OnProjectListMouseUp);
                return;
            case 3:
                ((global::Telerik.Windows.Controls.RadMenuItem)(target)).Click += new global::Telerik.Windows.RadRoutedEventHandler(this.OnMenuItemClick);
                return;
            case 4:
                ((global::Telerik.Windows.Controls.RadMenuItem)(target)).Click += new global::Telerik.Windows.RadRoutedEventHandler(this.OnMenuItemClick);
                return;
            case 5:
                ((global::Telerik.Windows.Controls.RadMenuItem)(target)).Click += new global::Telerik.Windows.RadRoutedEventHandler(this.OnMenuItemClick);
                return;
            case 6:
                ((global::Telerik.Windows.Controls.RadMenuItem)(target)).Click += new global::Telerik.Windows.RadRoutedEventHandler(this.OnMenuItemClick);
                return;
            case 7:
                ((global::Telerik.Windows.Controls.RadMenuItem)(target)).Click += new global::Telerik.Windows.RadRoutedEventHandler(this.OnMenuItemClick);
                return;
            default:
                // An unknown id only marks the content as loaded and wires nothing.
                this.contentLoaded = true;
                return;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.12.0")]
        internal global::System.Delegate CreateEventDelegate(global::System.Type delegateType, string handler) {
            // Binds the named instance method of this control to the given delegate type; it
            // throws if no method with that name and a matching signature exists.
            return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }
    }
}
