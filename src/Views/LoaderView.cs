/*
 * Code-behind for the loader view; construction just builds its markup-defined components.
 */
namespace Views
{
    public sealed partial class LoaderView
    {
        public LoaderView()
        {
            InitializeComponent();
        }
    }
}
