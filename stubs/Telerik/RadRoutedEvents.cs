// Stand-in for Telerik UI for WPF (Telerik.Windows.RadRoutedEventArgs, RadRoutedEventHandler): the routed event
// arguments and handler type of the menu, context-menu and tree events.
using System;
using System.Windows;

namespace Telerik.Windows
{
    /// <summary>
    /// Handler of the Rad* routed events (menu Click, context-menu ItemClick, tree PreviewSelected/PreviewCollapsed).
    /// Methods taking a plain <see cref="RoutedEventArgs"/> convert to it as well.
    /// </summary>
    public delegate void RadRoutedEventHandler(object sender, RadRoutedEventArgs e);

    /// <summary>
    /// Routed event arguments whose OriginalSource is the element the event is about (the clicked menu item,
    /// the tree item being selected or collapsed).
    /// </summary>
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs()
        {
        }

        public RadRoutedEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {
        }

        public RadRoutedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }

        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            if (genericHandler is RadRoutedEventHandler handler)
            {
                handler(genericTarget, this);
            }
            else
            {
                base.InvokeEventHandler(genericHandler, genericTarget);
            }
        }
    }
}
