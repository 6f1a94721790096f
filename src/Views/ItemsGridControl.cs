/*
 * Code-behind for a reusable grid control that exposes a bindable ItemsSource dependency property,
 * so a host can supply any sequence; when nothing is bound, the value is null.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for ItemsGridControl.xaml
    /// </summary>
    public partial class ItemsGridControl : UserControl
    {
        public ItemsGridControl()
        {
            InitializeComponent();
        }
        
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsGridControl), new PropertyMetadata(null));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }
    }
}
