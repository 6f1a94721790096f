namespace Permissions.Views;

using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Interaction logic for ThemedImageControl.xaml
/// </summary>
public sealed partial class ThemedImageControl : UserControl
{
    #region Dependency Properties

    /// <summary>
    /// Light Mode Image property
    /// </summary>
    public static readonly DependencyProperty LightImageProperty =
        DependencyProperty.Register( StringTable.ber( -1439001467 ), typeof( object ), typeof( ThemedImageControl ) );

    /// <summary>
    /// Dark Mode Image property
    /// </summary>
    public static readonly DependencyProperty DarkImageProperty =
        DependencyProperty.Register( StringTable.ber( -1439001350 ), typeof( object ), typeof( ThemedImageControl ) );

    /// <summary>
    /// Light Mode Image property accessor
    /// </summary>
    public object LightImage
    {
        get => GetValue( LightImageProperty );
        set => SetValue( LightImageProperty, value );
    }

    /// <summary>
    /// Dark Mode Image property accessor
    /// </summary>
    public object DarkImage
    {
        get => GetValue( DarkImageProperty );
        set => SetValue( DarkImageProperty, value );
    }

    #endregion Dependency Properties

    /// <summary>
    /// Default Constructor
    /// </summary>
    public ThemedImageControl()
    {
        this.InitializeComponent();

        // A null style removes the dashed focus rectangle.
        this.FocusVisualStyle = default;  // remove default dashed line focus indicator border

        // Only the host gets this control as its DataContext, so bindings inside can reach
        // LightImage and DarkImage while the control's own DataContext is left to its parent.
        ImageHost.DataContext = this;
    }
}
