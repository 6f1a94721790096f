using System.Windows.Controls;

namespace Views;

/// <summary>
///     Interaction logic for ContentView.xaml
/// </summary>
public sealed partial class ContentView : UserControl {
    /// <summary>
    /// Loads the markup defined in ContentView.xaml.
    /// </summary>
    public ContentView() {
        this.InitializeComponent();
    }
}
