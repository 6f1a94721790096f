// Stand-in for Telerik UI for WPF list, input and layout controls (Telerik.Windows.Controls.RadListBox, RadComboBox,
// RadTabControl, RadTabItem, RadWatermarkTextBox, RadToggleSwitchButton, RadExpander, RadGlyph, RadTreeMap,
// RadCartesianChart with its axes and bar series; Telerik.Windows.Controls.Primitives.ItemsControlSelector): the
// matching WPF controls.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Telerik.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls.Primitives
{
    /// <summary>
    /// Base of <see cref="Telerik.Windows.Controls.RadListBox"/>: a WPF ListBox (selector with single or
    /// extended selection).
    /// </summary>
    public class ItemsControlSelector : ListBox
    {
    }
}

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A WPF ListBox.
    /// </summary>
    public class RadListBox : ItemsControlSelector
    {
    }

    /// <summary>
    /// A WPF ComboBox with an icon template property for the markup.
    /// </summary>
    public class RadComboBox : ComboBox
    {
        public static readonly DependencyProperty IconTemplateProperty = DependencyProperty.Register(
            nameof(IconTemplate), typeof(DataTemplate), typeof(RadComboBox), new PropertyMetadata(null));

        /// <summary>
        /// Template of an icon for the box. Kept for the markup; the standard ComboBox template does not show it.
        /// </summary>
        public DataTemplate IconTemplate
        {
            get { return (DataTemplate)GetValue(IconTemplateProperty); }
            set { SetValue(IconTemplateProperty, value); }
        }
    }

    /// <summary>
    /// A WPF TabControl whose generated tabs are <see cref="RadTabItem"/>s.
    /// </summary>
    public class RadTabControl : TabControl
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadTabItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TabItem;
        }
    }

    /// <summary>
    /// A WPF TabItem.
    /// </summary>
    public class RadTabItem : TabItem
    {
    }

    /// <summary>
    /// A WPF ToggleButton.
    /// </summary>
    public class RadToggleSwitchButton : ToggleButton
    {
    }

    /// <summary>
    /// A WPF Expander.
    /// </summary>
    public class RadExpander : Expander
    {
    }

    /// <summary>
    /// A font glyph element; the code only tests for the type.
    /// </summary>
    public class RadGlyph : FrameworkElement
    {
    }

    /// <summary>
    /// Tree-map chart: a WPF ItemsControl over its items (ItemsSource).
    /// </summary>
    public class RadTreeMap : ItemsControl
    {
    }

    /// <summary>
    /// Cartesian chart: holds its axes and series (the series as logical children, so they bind to the
    /// chart's DataContext); it draws nothing.
    /// </summary>
    [ContentProperty(nameof(Series))]
    public class RadCartesianChart : Control
    {
        public RadCartesianChart()
        {
            Series.CollectionChanged += (sender, e) =>
            {
                foreach (object series in e.NewItems ?? new object[0])
                {
                    AddLogicalChild(series);
                }
            };
        }

        public CartesianAxis HorizontalAxis { get; set; }

        public CartesianAxis VerticalAxis { get; set; }

        public ObservableCollection<CartesianSeries> Series { get; } = new ObservableCollection<CartesianSeries>();
    }

    /// <summary>
    /// An axis of a <see cref="RadCartesianChart"/>.
    /// </summary>
    public class CartesianAxis : FrameworkElement
    {
    }

    public class CategoricalAxis : CartesianAxis
    {
    }

    public class LinearAxis : CartesianAxis
    {
    }

    /// <summary>
    /// A series of a <see cref="RadCartesianChart"/>: its items and the names of the item properties
    /// that give each point's category and value.
    /// </summary>
    public class CartesianSeries : FrameworkElement
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(CartesianSeries));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string CategoryBinding { get; set; }

        public string ValueBinding { get; set; }
    }

    public class BarSeries : CartesianSeries
    {
    }

    /// <summary>
    /// A WPF TextBox that shows <see cref="WatermarkContent"/> with <see cref="WatermarkContentTemplate"/> while it
    /// is empty and has no keyboard focus.
    /// </summary>
    public class RadWatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkContentProperty = DependencyProperty.Register(
            nameof(WatermarkContent), typeof(object), typeof(RadWatermarkTextBox), new PropertyMetadata(null, OnWatermarkChanged));

        public static readonly DependencyProperty WatermarkContentTemplateProperty = DependencyProperty.Register(
            nameof(WatermarkContentTemplate), typeof(DataTemplate), typeof(RadWatermarkTextBox), new PropertyMetadata(null, OnWatermarkChanged));

        private WatermarkAdorner adorner;

        public RadWatermarkTextBox()
        {
            Loaded += (sender, e) => UpdateWatermark();
            Unloaded += (sender, e) => RemoveWatermark();
        }

        public object WatermarkContent
        {
            get { return GetValue(WatermarkContentProperty); }
            set { SetValue(WatermarkContentProperty, value); }
        }

        public DataTemplate WatermarkContentTemplate
        {
            get { return (DataTemplate)GetValue(WatermarkContentTemplateProperty); }
            set { SetValue(WatermarkContentTemplateProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            UpdateWatermark();
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            UpdateWatermark();
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            UpdateWatermark();
        }

        private static void OnWatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (RadWatermarkTextBox)d;
            box.RemoveWatermark();
            box.UpdateWatermark();
        }

        private void UpdateWatermark()
        {
            bool show = string.IsNullOrEmpty(Text) && !IsKeyboardFocusWithin
                && (WatermarkContent != null || WatermarkContentTemplate != null);
            if (!show)
            {
                RemoveWatermark();
                return;
            }

            AdornerLayer layer = adorner == null ? AdornerLayer.GetAdornerLayer(this) : null;
            if (layer != null)
            {
                adorner = new WatermarkAdorner(this);
                layer.Add(adorner);
            }
        }

        private void RemoveWatermark()
        {
            if (adorner != null)
            {
                AdornerLayer.GetAdornerLayer(this)?.Remove(adorner);
                adorner = null;
            }
        }

        /// <summary>
        /// Draws the watermark over the empty text box; clicks pass through to the box.
        /// </summary>
        private sealed class WatermarkAdorner : Adorner
        {
            private readonly ContentPresenter presenter;

            public WatermarkAdorner(RadWatermarkTextBox box)
                : base(box)
            {
                IsHitTestVisible = false;
                presenter = new ContentPresenter
                {
                    Content = box.WatermarkContent,
                    ContentTemplate = box.WatermarkContentTemplate,
                    Margin = new Thickness(box.BorderThickness.Left + box.Padding.Left + 3, box.BorderThickness.Top + box.Padding.Top + 1, 0, 0),
                    Opacity = 0.6,
                };
                AddVisualChild(presenter);
            }

            protected override int VisualChildrenCount
            {
                get { return 1; }
            }

            protected override Visual GetVisualChild(int index)
            {
                return presenter;
            }

            protected override Size MeasureOverride(Size constraint)
            {
                presenter.Measure(AdornedElement.RenderSize);
                return AdornedElement.RenderSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                presenter.Arrange(new Rect(finalSize));
                return finalSize;
            }
        }
    }
}
