/*
 * Exposes LightImage and DarkImage as object-typed dependency properties so that XAML can set and
 * bind them.
 */
using System.Windows;
using System.Windows.Controls;

namespace Views;
/// <summary>
/// Interaction logic for ThemedImageControl.xaml
/// </summary>
public sealed partial class ThemedImageControl : UserControl
{
    public ThemedImageControl()
    {
        this.InitializeComponent();

        this.FocusVisualStyle = null;
        // Pointing ContentHost's DataContext at the control lets bindings inside it reach
        // LightImage and DarkImage while the control keeps whatever DataContext its parent gives
        // it.
        this.ContentHost.DataContext = this;
    }

    public static readonly DependencyProperty LightImageProperty =
        DependencyProperty.Register("LightImage", typeof(object), typeof(ThemedImageControl));

    public static readonly DependencyProperty DarkImageProperty =
        DependencyProperty.Register("DarkImage", typeof(object), typeof(ThemedImageControl));

    public object LightImage
    {
        get { return this.GetValue(LightImageProperty); }
        set { this.SetValue(LightImageProperty, value); }
    }

    public object DarkImage
    {
        get { return this.GetValue(DarkImageProperty); }
        set { this.SetValue(DarkImageProperty, value); }
    }
}
