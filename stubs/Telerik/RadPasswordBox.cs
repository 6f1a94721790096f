// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.RadPasswordBox): a Control hosting a WPF PasswordBox
// (which is sealed) and passing on its Password and PasswordChanged.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Password entry. Focus() moves the keyboard focus into the hosted PasswordBox; PasswordChanged is the
    /// PasswordBox's event, raised with this control as sender.
    /// </summary>
    public class RadPasswordBox : Control
    {
        public static readonly RoutedEvent PasswordChangedEvent = PasswordBox.PasswordChangedEvent.AddOwner(typeof(RadPasswordBox));

        private readonly PasswordBox box;

        public RadPasswordBox()
        {
            box = new PasswordBox();
            AddVisualChild(box);
            AddLogicalChild(box);
            IsTabStop = false;
        }

        /// <summary>
        /// Raised when the password changes.
        /// </summary>
        public event RoutedEventHandler PasswordChanged
        {
            add { AddHandler(PasswordChangedEvent, value); }
            remove { RemoveHandler(PasswordChangedEvent, value); }
        }

        public string Password
        {
            get { return box.Password; }
            set { box.Password = value ?? string.Empty; }
        }

        protected override int VisualChildrenCount
        {
            get { return box == null ? 0 : 1; }
        }

        protected override System.Collections.IEnumerator LogicalChildren
        {
            get { return (box == null ? new object[0] : new object[] { box }).GetEnumerator(); }
        }

        protected override Visual GetVisualChild(int index)
        {
            return box;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            box.Measure(constraint);
            return box.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            box.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (ReferenceEquals(e.NewFocus, this))
            {
                box.Focus();
            }
        }
    }
}
