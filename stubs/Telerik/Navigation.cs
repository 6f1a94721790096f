// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.RadNavigationView, RadNavigationViewItem): a WPF
// ListBox of navigation entries in a pane at the left, with the Content the code sets shown beside it.
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Navigation pane (the items) plus the current view (<see cref="Content"/>).
    /// </summary>
    public class RadNavigationView : ListBox
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
            nameof(Content), typeof(object), typeof(RadNavigationView), new PropertyMetadata(null, OnContentChanged));

        public RadNavigationView()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));

            var dock = new FrameworkElementFactory(typeof(DockPanel));
            var pane = new FrameworkElementFactory(typeof(ScrollViewer));
            pane.SetValue(DockPanel.DockProperty, Dock.Left);
            // The pane is always open at a fixed 220 width, and this template has no toggle button
            // and no display modes, unlike Telerik's RadNavigationView, whose pane can be
            // collapsed and reopened with a toggle button.
            pane.SetValue(WidthProperty, 220.0);
            pane.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
            pane.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            pane.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));

            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentProperty));

            dock.AppendChild(pane);
            dock.AppendChild(content);
            border.AppendChild(dock);
            var template = new ControlTemplate(typeof(RadNavigationView)) { VisualTree = border };
            template.Seal();
            Template = template;
        }

        /// <summary>
        /// The view shown beside the navigation pane.
        /// </summary>
        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                var children = new List<object>();
                IEnumerator items = base.LogicalChildren;
                while (items != null && items.MoveNext())
                {
                    children.Add(items.Current);
                }

                if (Content is DependencyObject content && LogicalTreeHelper.GetParent(content) == this)
                {
                    children.Add(content);
                }

                return children.GetEnumerator();
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadNavigationViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ListBoxItem;
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (RadNavigationView)d;
            if (e.OldValue is DependencyObject oldContent && LogicalTreeHelper.GetParent(oldContent) == view)
            {
                view.RemoveLogicalChild(oldContent);
            }

            if (e.NewValue is DependencyObject newContent && LogicalTreeHelper.GetParent(newContent) == null)
            {
                view.AddLogicalChild(newContent);
            }
        }
    }

    /// <summary>
    /// One entry of a <see cref="RadNavigationView"/> (the code tells entries apart by Tag).
    /// </summary>
    public class RadNavigationViewItem : ListBoxItem
    {
    }
}
