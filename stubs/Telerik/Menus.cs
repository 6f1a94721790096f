// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.RadContextMenu, RadMenu, RadMenuItem, RadMenuGroupItem):
// WPF ContextMenu/Menu/MenuItem; the context menu raises ItemClick, is attached through RadContextMenu.ContextMenu
// and tells which element under the mouse it was opened on (GetClickedElement).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A ContextMenu that raises <see cref="ItemClick"/> for each clicked item and remembers the element it was
    /// opened on. Put on an element with the attached <c>RadContextMenu.ContextMenu</c> property.
    /// </summary>
    public class RadContextMenu : ContextMenu
    {
        /// <summary>
        /// Attached: the context menu of an element. Sets the element's WPF ContextMenu and records the element
        /// under the mouse each time the menu opens.
        /// </summary>
        public static new readonly DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached(
            "ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu), new PropertyMetadata(null, OnContextMenuChanged));

        public static readonly RoutedEvent ItemClickEvent = EventManager.RegisterRoutedEvent(
            nameof(ItemClick), RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadContextMenu));

        private static readonly ContextMenuEventHandler OwnerOpeningHandler = OnOwnerContextMenuOpening;

        private DependencyObject clickedSource;

        public RadContextMenu()
        {
            AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(OnMenuItemClick));
        }

        /// <summary>
        /// Raised when an item of the menu is clicked; OriginalSource is the clicked menu item.
        /// </summary>
        public event RadRoutedEventHandler ItemClick
        {
            add { AddHandler(ItemClickEvent, value); }
            remove { RemoveHandler(ItemClickEvent, value); }
        }

        public static RadContextMenu GetContextMenu(DependencyObject element)
        {
            return (RadContextMenu)element.GetValue(ContextMenuProperty);
        }

        public static void SetContextMenu(DependencyObject element, RadContextMenu value)
        {
            element.SetValue(ContextMenuProperty, value);
        }

        /// <summary>
        /// The element of type T under the mouse when the menu opened: the clicked element itself or its nearest
        /// ancestor of that type (also above the element the menu is attached to, as when the menu sits in an item
        /// template); null when there is none.
        /// </summary>
        public T GetClickedElement<T>()
            where T : DependencyObject
        {
            DependencyObject current = clickedSource ?? PlacementTarget;
            while (current != null)
            {
                if (current is T match)
                {
                    return match;
                }

                current = VisualTreeWalker.GetParent(current);
            }

            return null;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadMenuItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is MenuItem || item is Separator;
        }

        private static void OnContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not FrameworkElement element)
            {
                return;
            }

            element.RemoveHandler(ContextMenuOpeningEvent, OwnerOpeningHandler);
            if (e.NewValue is RadContextMenu menu)
            {
                element.ContextMenu = menu;
                element.AddHandler(ContextMenuOpeningEvent, OwnerOpeningHandler, true);
            }
            else if (ReferenceEquals(element.ContextMenu, e.OldValue))
            {
                element.ClearValue(FrameworkElement.ContextMenuProperty);
            }
        }

        private static void OnOwnerContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (sender is DependencyObject owner && GetContextMenu(owner) is RadContextMenu menu)
            {
                menu.clickedSource = e.OriginalSource as DependencyObject ?? owner;
            }
        }

        private void OnMenuItemClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RadRoutedEventArgs(ItemClickEvent, e.OriginalSource));
        }
    }

    /// <summary>
    /// A WPF Menu whose items are laid out horizontally or vertically.
    /// </summary>
    public class RadMenu : Menu
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            nameof(Orientation), typeof(Orientation), typeof(RadMenu), new PropertyMetadata(Orientation.Horizontal, OnOrientationChanged));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadMenuItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is MenuItem || item is Separator;
        }

        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, (Orientation)e.NewValue);
            ((RadMenu)d).ItemsPanel = new ItemsPanelTemplate(panel);
        }
    }

    /// <summary>
    /// A WPF MenuItem whose Click passes <see cref="RadRoutedEventArgs"/> (handlers taking RoutedEventArgs fit too).
    /// The WPF click still bubbles, so a <see cref="RadContextMenu"/> around the item raises ItemClick.
    /// </summary>
    public class RadMenuItem : MenuItem
    {
        private RadRoutedEventHandler click;

        /// <summary>
        /// Raised when the item is clicked; sender and OriginalSource are the item.
        /// </summary>
        public new event RadRoutedEventHandler Click
        {
            add { click += value; }
            remove { click -= value; }
        }

        protected override void OnClick()
        {
            click?.Invoke(this, new RadRoutedEventArgs(MenuItem.ClickEvent, this));
            base.OnClick();
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadMenuItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is MenuItem || item is Separator;
        }
    }

    /// <summary>
    /// A menu item that shows its children (any controls) as a panel in place, as in a drop-down.
    /// </summary>
    public class RadMenuGroupItem : RadMenuItem
    {
        public RadMenuGroupItem()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
            border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
            border.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            var template = new ControlTemplate(typeof(RadMenuGroupItem)) { VisualTree = border };
            template.Seal();
            Template = template;
            KeyboardNavigation.SetDirectionalNavigation(this, KeyboardNavigationMode.Cycle);
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is UIElement;
        }
    }
}
