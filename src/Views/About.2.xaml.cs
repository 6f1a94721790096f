using System.Windows.Controls;

namespace Views {
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class EmptyView : UserControl
    {
        /// <summary>
        /// Has no behaviour beyond loading its XAML, which declares no content.
        /// </summary>
        public EmptyView()
        {
            InitializeComponent();
        }
    }
}
