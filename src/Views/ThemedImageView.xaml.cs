/*
 * User control holding a light and a dark image as object-typed dependency properties. Its inner
 * ImageHost binds to the control itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    public sealed partial class ThemedImageView : UserControl
    {
        public ThemedImageView()
        {
            InitializeComponent();
            // Removes the keyboard focus rectangle for this control.
            FocusVisualStyle = null;
            // Bindings inside ImageHost resolve against this control's LightImage and DarkImage
            // rather than the inherited DataContext.
            ImageHost.DataContext = this;
        }

        /// <summary>
        /// The registered name comes from StringLookup. No metadata is given, so the default value
        /// is null.
        /// </summary>
        public static readonly DependencyProperty LightImageProperty = DependencyProperty.Register(StringLookup.Get(-492097101), typeof(object), typeof(ThemedImageView));

        public static readonly DependencyProperty DarkImageProperty = DependencyProperty.Register(StringLookup.Get(-492097470), typeof(object), typeof(ThemedImageView));

        public object LightImage
        {
            get { return GetValue(LightImageProperty); }
            set { SetValue(LightImageProperty, value); }
        }

        public object DarkImage
        {
            get { return GetValue(DarkImageProperty); }
            set { SetValue(DarkImageProperty, value); }
        }
    }
}
