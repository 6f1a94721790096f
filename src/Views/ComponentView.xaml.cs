/*
 * Code-behind for a user control that only builds its XAML content and holds no logic.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Views;

/// <summary>
///     Interaction logic for ComponentView.xaml
/// </summary>
public sealed partial class ComponentView : UserControl {
    public ComponentView() {
        this.InitializeComponent();
    }
}
