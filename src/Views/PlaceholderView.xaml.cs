/*
 * User control code-behind that only loads its XAML content and adds no behavior.
 */
namespace Views {
    using System.Windows;
    using System.Windows.Controls;
    
    
    public sealed partial class PlaceholderView : System.Windows.Controls.UserControl {
        
        public PlaceholderView() {
            this.InitializeComponent();
        }
    }
}
