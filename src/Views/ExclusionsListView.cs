using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for ExclusionsListView.xaml
    /// </summary>
    public partial class ExclusionsListView : UserControl
    {
        /// <summary>
        /// This view has no logic of its own.
        /// </summary>
        public ExclusionsListView()
        {
            InitializeComponent();
        }
    }
}
