/*
 * User control with no code beyond loading its markup in the constructor.
 */
using System.Windows.Controls;
using System.Windows.Markup;

namespace Views
{
    public sealed partial class PlaceholderView : UserControl, IComponentConnector
    {
        public PlaceholderView()
        {
            InitializeComponent();
        }
    }

}
