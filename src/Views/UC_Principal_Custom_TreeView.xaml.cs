/*
 * ThemeImageView is a UserControl with two object-valued dependency properties, LightImage and
 * DarkImage. Its constructor sets ContentHost's DataContext to the control itself, so bindings
 * inside ContentHost resolve against those properties.
 */
using System.Windows;
using System.Windows.Controls;
namespace Views;

public sealed partial class ThemeImageView : UserControl
{
    public ThemeImageView()
    {
        InitializeComponent();
        // A null FocusVisualStyle removes the focus rectangle WPF would otherwise draw around the
        // control.
        FocusVisualStyle = null;
        ContentHost.DataContext = this;
    }

    public static readonly DependencyProperty LightImageProperty = DependencyProperty.Register(StringLookup.xi(-225770949), typeof(object),
    typeof(ThemeImageView));

    public static readonly DependencyProperty DarkImageProperty = DependencyProperty.Register(StringLookup.xi(-225771000), typeof(object),
    typeof(ThemeImageView));

    public object LightImage
    {
        get => GetValue(LightImageProperty);
        set => SetValue(LightImageProperty, value);
    }
    public object DarkImage
    {
        get => GetValue(DarkImageProperty);
        set => SetValue(DarkImageProperty, value);
    }
}

#pragma warning restore CA1515
