/*
 * Window shell with no logic beyond loading its XAML.
 */
namespace Views
{
    public sealed partial class ContentWindow : ChromeWindow
    {
        public ContentWindow()
        {
            InitializeComponent();
        }
    }
}
