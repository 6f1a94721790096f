// Stand-in for Telerik UI for WPF drag and drop (Telerik.Windows.DragDrop.DragDropManager, DragEventArgs,
// DragEventHandler): attaches handlers to the WPF Drop / DragOver events and passes the data, effects and
// Handled flag through.
using System;
using System.Windows;

namespace Telerik.Windows.DragDrop
{
    public delegate void DragEventHandler(object sender, DragEventArgs e);

    /// <summary>
    /// Wraps the WPF drag event; Effects and Handled are written back to it.
    /// </summary>
    public class DragEventArgs : RoutedEventArgs
    {
        private readonly System.Windows.DragEventArgs inner;

        public DragEventArgs(System.Windows.DragEventArgs inner)
            : base(inner?.RoutedEvent, inner?.Source)
        {
            this.inner = inner ?? throw new ArgumentNullException(nameof(inner));
        }

        /// <summary>
        /// The dragged data (a System.Windows.DataObject for files dragged from the shell).
        /// </summary>
        public object Data
        {
            get { return inner.Data; }
        }

        public DragDropEffects Effects
        {
            get { return inner.Effects; }
            set { inner.Effects = value; }
        }

        public DragDropEffects AllowedEffects
        {
            get { return inner.AllowedEffects; }
        }

        public DragDropKeyStates KeyStates
        {
            get { return inner.KeyStates; }
        }

        public Point GetPosition(IInputElement relativeTo)
        {
            return inner.GetPosition(relativeTo);
        }
    }

    public static class DragDropManager
    {
        /// <summary>
        /// Calls the handler when data is dropped on the element (which is made a drop target).
        /// </summary>
        public static void AddDropHandler(DependencyObject element, DragEventHandler handler)
        {
            AddHandler(element, UIElement.DropEvent, handler);
        }

        /// <summary>
        /// Calls the handler while data is dragged over the element; it sets Effects and Handled.
        /// </summary>
        public static void AddDragOverHandler(DependencyObject element, DragEventHandler handler)
        {
            AddHandler(element, UIElement.DragOverEvent, handler);
        }

        private static void AddHandler(DependencyObject element, RoutedEvent routedEvent, DragEventHandler handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            var wpfHandler = new System.Windows.DragEventHandler((sender, e) => Invoke(handler, sender, e));
            switch (element)
            {
                case UIElement uiElement:
                    uiElement.AllowDrop = true;
                    uiElement.AddHandler(routedEvent, wpfHandler);
                    break;
                case ContentElement contentElement:
                    contentElement.AllowDrop = true;
                    contentElement.AddHandler(routedEvent, wpfHandler);
                    break;
                default:
                    throw new ArgumentException("Drag and drop handlers need a UIElement or ContentElement.", nameof(element));
            }
        }

        private static void Invoke(DragEventHandler handler, object sender, System.Windows.DragEventArgs e)
        {
            var args = new DragEventArgs(e);
            handler(sender, args);
            if (args.Handled)
            {
                e.Handled = true;
            }
        }
    }
}
