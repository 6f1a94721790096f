using System.Windows.Controls;

namespace Views;

/// <summary>
/// Interaction logic for ContentPanel.xaml
/// </summary>
public sealed partial class ContentPanel : UserControl
{
    /// <summary>
    /// Loads the XAML-defined layout for this panel.
    /// </summary>
    public ContentPanel()
    {
        InitializeComponent();
    }
}
