// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.RadButton, RadDropDownButton, RadSplitButton):
// WPF Buttons; the drop-down and split buttons show DropDownContent in a Popup that IsOpen opens and closes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Look of a <see cref="RadButton"/> (XAML sets Type="Normal").
    /// </summary>
    public enum RadButtonType
    {
        Normal,
        Submit,
        Reset,
    }

    /// <summary>
    /// A WPF Button with the two extra properties the XAML sets.
    /// </summary>
    public class RadButton : Button
    {
        public static readonly DependencyProperty TypeProperty = DependencyProperty.Register(
            nameof(Type), typeof(RadButtonType), typeof(RadButton), new PropertyMetadata(RadButtonType.Normal));

        public static readonly DependencyProperty IconTemplateProperty = DependencyProperty.Register(
            nameof(IconTemplate), typeof(DataTemplate), typeof(RadButton), new PropertyMetadata(null));

        public RadButtonType Type
        {
            get { return (RadButtonType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }

        /// <summary>
        /// Template of an icon for the button. Kept for the markup; the standard Button template does not show it.
        /// </summary>
        public DataTemplate IconTemplate
        {
            get { return (DataTemplate)GetValue(IconTemplateProperty); }
            set { SetValue(IconTemplateProperty, value); }
        }
    }

    /// <summary>
    /// What <see cref="RadDropDownButton"/> and <see cref="RadSplitButton"/> share: the drop-down holding
    /// <see cref="DropDownContent"/>, opened and closed by <see cref="IsOpen"/>.
    /// </summary>
    public abstract class DropDownButtonBase : RadButton
    {
        public static readonly DependencyProperty IsOpenProperty = DropDownPart.RegisterIsOpen(typeof(DropDownButtonBase));

        public static readonly DependencyProperty DropDownContentProperty = DependencyProperty.Register(
            nameof(DropDownContent), typeof(object), typeof(DropDownButtonBase),
            new PropertyMetadata(null, (d, e) => ((DropDownButtonBase)d).OnDropDownContentChanged(e.OldValue, e.NewValue)));

        public static readonly DependencyProperty DropDownContentTemplateProperty = DependencyProperty.Register(
            nameof(DropDownContentTemplate), typeof(DataTemplate), typeof(DropDownButtonBase), new PropertyMetadata(null));

        private protected readonly DropDownPart part;

        private protected DropDownButtonBase()
        {
            part = new DropDownPart(this, IsOpenProperty, DropDownContentProperty, DropDownContentTemplateProperty);
            AddLogicalChild(part.Popup);
            Template = DropDownPart.CreateTemplate(GetType());
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public object DropDownContent
        {
            get { return GetValue(DropDownContentProperty); }
            set { SetValue(DropDownContentProperty, value); }
        }

        public DataTemplate DropDownContentTemplate
        {
            get { return (DataTemplate)GetValue(DropDownContentTemplateProperty); }
            set { SetValue(DropDownContentTemplateProperty, value); }
        }

        protected override IEnumerator LogicalChildren
        {
            get { return DropDownPart.Append(base.LogicalChildren, part?.Popup, DropDownContent, this); }
        }

        private void OnDropDownContentChanged(object oldValue, object newValue)
        {
            if (oldValue is FrameworkElement oldElement && oldElement.Parent == this)
            {
                RemoveLogicalChild(oldElement);
            }

            if (newValue is FrameworkElement newElement && newElement.Parent == null)
            {
                AddLogicalChild(newElement);
            }
        }
    }

    /// <summary>
    /// A button that opens a drop-down holding <see cref="DropDownButtonBase.DropDownContent"/> when clicked.
    /// </summary>
    public class RadDropDownButton : DropDownButtonBase
    {
        public static readonly RoutedEvent DropDownOpeningEvent = EventManager.RegisterRoutedEvent(
            nameof(DropDownOpening), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RadDropDownButton));

        /// <summary>
        /// Raised before the drop-down opens.
        /// </summary>
        public event RoutedEventHandler DropDownOpening
        {
            add { AddHandler(DropDownOpeningEvent, value); }
            remove { RemoveHandler(DropDownOpeningEvent, value); }
        }

        /// <summary>
        /// A click toggles the drop-down; a click that has just closed it (by clicking the button) leaves it closed.
        /// </summary>
        protected override void OnClick()
        {
            if (IsOpen || part.JustClosed)
            {
                IsOpen = false;
            }
            else
            {
                RaiseEvent(new RoutedEventArgs(DropDownOpeningEvent, this));
                IsOpen = true;
            }

            base.OnClick();
        }
    }

    /// <summary>
    /// A button with an action part (raises Click) and an arrow part at its right edge that opens the drop-down
    /// holding <see cref="DropDownButtonBase.DropDownContent"/>. Alt+Down and F4 open it from the keyboard.
    /// </summary>
    public class RadSplitButton : DropDownButtonBase
    {
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (e.GetPosition(this).X >= ActualWidth - DropDownPart.ArrowZoneWidth)
            {
                IsOpen = !IsOpen && !part.JustClosed;
                e.Handled = true;
                return;
            }

            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            bool altDown = e.Key == Key.System && e.SystemKey == Key.Down;
            if (altDown || e.Key == Key.F4)
            {
                IsOpen = !IsOpen;
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }
    }

    /// <summary>
    /// The drop-down of <see cref="RadDropDownButton"/> and <see cref="RadSplitButton"/>: a Popup under the button
    /// whose ContentPresenter shows the owner's DropDownContent with DropDownContentTemplate. The Popup and the
    /// content element are logical children of the owner, so DataContext flows into the content (also before the
    /// first opening) and ParentOfType finds the owner.
    /// </summary>
    internal sealed class DropDownPart
    {
        internal const double ArrowZoneWidth = 20;

        private DateTime closedAt = DateTime.MinValue;

        internal DropDownPart(Control owner, DependencyProperty isOpen, DependencyProperty content, DependencyProperty contentTemplate)
        {
            var presenter = new ContentPresenter();
            presenter.SetBinding(ContentPresenter.ContentProperty, new Binding { Source = owner, Path = new PropertyPath(content) });
            presenter.SetBinding(ContentPresenter.ContentTemplateProperty, new Binding { Source = owner, Path = new PropertyPath(contentTemplate) });

            var border = new Border
            {
                Background = SystemColors.WindowBrush,
                BorderBrush = SystemColors.ActiveBorderBrush,
                BorderThickness = new Thickness(1),
                Child = presenter,
            };

            Popup = new Popup
            {
                Child = border,
                PlacementTarget = owner,
                Placement = PlacementMode.Bottom,
                StaysOpen = false,
            };
            var isOpenBinding = new Binding { Source = owner, Path = new PropertyPath(isOpen), Mode = BindingMode.TwoWay };
            Popup.SetBinding(Popup.IsOpenProperty, isOpenBinding);
            Popup.Closed += (sender, e) =>
            {
                closedAt = DateTime.UtcNow;
                owner.SetCurrentValue(isOpen, false);
                if (BindingOperations.GetBindingExpression(Popup, Popup.IsOpenProperty) == null)
                {
                    Popup.SetBinding(Popup.IsOpenProperty, isOpenBinding);
                }
            };
        }

        internal Popup Popup { get; }

        /// <summary>
        /// True right after the popup closed itself (a click outside it, for instance on the owner button).
        /// </summary>
        internal bool JustClosed
        {
            get { return (DateTime.UtcNow - closedAt).TotalMilliseconds < 300; }
        }

        internal static DependencyProperty RegisterIsOpen(Type ownerType)
        {
            return DependencyProperty.Register(
                "IsOpen", typeof(bool), ownerType, new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        }

        /// <summary>
        /// The owner's logical children: its own, the popup, and the drop-down content when the owner is its parent.
        /// </summary>
        internal static IEnumerator Append(IEnumerator children, Popup popup, object content, FrameworkElement owner)
        {
            var list = new List<object>();
            if (children != null)
            {
                while (children.MoveNext())
                {
                    list.Add(children.Current);
                }
            }

            if (popup != null)
            {
                list.Add(popup);
            }

            if (content is FrameworkElement element && element.Parent == owner)
            {
                list.Add(element);
            }

            return list.GetEnumerator();
        }

        /// <summary>
        /// Border with the content and a drop-down arrow at the right.
        /// </summary>
        internal static ControlTemplate CreateTemplate(Type ownerType)
        {
            var border = new FrameworkElementFactory(typeof(Border), "Bd");
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
            border.SetValue(UIElement.SnapsToDevicePixelsProperty, true);

            var dock = new FrameworkElementFactory(typeof(DockPanel));

            var arrow = new FrameworkElementFactory(typeof(Path));
            arrow.SetValue(DockPanel.DockProperty, Dock.Right);
            arrow.SetValue(Path.DataProperty, Geometry.Parse("M0,0 L8,0 L4,4 Z"));
            arrow.SetValue(Shape.FillProperty, new TemplateBindingExtension(Control.ForegroundProperty));
            arrow.SetValue(FrameworkElement.MarginProperty, new Thickness(6, 0, 6, 0));
            arrow.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetValue(FrameworkElement.MarginProperty, new TemplateBindingExtension(Control.PaddingProperty));
            presenter.SetValue(FrameworkElement.HorizontalAlignmentProperty, new TemplateBindingExtension(Control.HorizontalContentAlignmentProperty));
            presenter.SetValue(FrameworkElement.VerticalAlignmentProperty, new TemplateBindingExtension(Control.VerticalContentAlignmentProperty));
            presenter.SetValue(ContentPresenter.RecognizesAccessKeyProperty, true);

            dock.AppendChild(arrow);
            dock.AppendChild(presenter);
            border.AppendChild(dock);

            var template = new ControlTemplate(ownerType) { VisualTree = border };

            var hover = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
            hover.Setters.Add(new Setter(Border.BackgroundProperty, SystemColors.ControlLightBrush, "Bd"));
            template.Triggers.Add(hover);

            var disabled = new Trigger { Property = UIElement.IsEnabledProperty, Value = false };
            disabled.Setters.Add(new Setter(UIElement.OpacityProperty, 0.5));
            template.Triggers.Add(disabled);

            template.Seal();
            return template;
        }
    }
}
