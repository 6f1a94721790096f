using System;
using System.Windows;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows.Markup;
using System.Globalization;

namespace Permissions.Views
{
    /// <summary>
    /// Binds a value to a resource key: the bound value is used as the key for a dynamic resource
    /// reference on the target property.
    /// </summary>
    public sealed class ResourceBindingExtension : MarkupExtension
    {
        public ResourceBindingExtension()
        {

        }

        public ResourceBindingExtension(string path)
        {
            Path = new PropertyPath(path);
        }

        /// <summary>
        /// Hidden attached property that receives the inner binding's result; its change callback
        /// applies the resource reference.
        /// </summary>
        public static readonly DependencyProperty ResourceValueProperty = DependencyProperty.RegisterAttached("BindingExtensionBehavior", typeof(object), typeof(ResourceBindingExtension), new PropertyMetadata(null, OnContentChanged));

        private object fallbackValue;
        public object Source { get; set; }
        public PropertyPath Path { get; set; }
        [DefaultValue(null)]
        public string XPath { get; set; }
        [DefaultValue(BindingMode.Default)]
        public BindingMode Mode { get; set; }
        [DefaultValue(UpdateSourceTrigger.Default)]
        public UpdateSourceTrigger UpdateTrigger { get; set; }
        [DefaultValue(null)]
        public IValueConverter Converter { get; set; }
        [DefaultValue(null)]
        public object ConverterParameter { get; set; }
        [DefaultValue(null), TypeConverter(typeof(CultureInfoIetfLanguageTagConverter))]
        public CultureInfo ConverterCulture { get; set; }
        [DefaultValue(null)]
        public RelativeSource RelativeSourceMode { get; set; }
        [DefaultValue(null)]
        public string ElementName { get; set; }

        public object GetFallbackValue()
        {
            return fallbackValue;
        }

        public void SetFallbackValue(object value)
        {
            fallbackValue = value;
        }

        private sealed class TupleValueConverter : IMultiValueConverter
        {
            public static readonly TupleValueConverter Instance = new TupleValueConverter();
            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                // Pairs the bound value with the target property passed as parameter, so the
                // callback knows which property to set.
                return Tuple.Create(values[0], (DependencyProperty)parameter);
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// A null value restores the property's default from its metadata; any other value is
        /// turned into a string and used as a resource key.
        /// </summary>
        private static void OnContentChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement fe = target as FrameworkElement;
            if (fe != null && e.NewValue is Tuple<object, DependencyProperty> tuple)
            {
                var (value, property) = tuple;
                if (value == null)
                {
                    fe.SetValue(property, property.GetMetadata(fe).DefaultValue);
                }
                else
                {
                    fe.SetResourceReference(property, value.ToString());
                }
            }
        }

        /// <summary>
        /// Returns null, not a value, in the normal case: the target is set later through the
        /// callback, not directly.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // IProvideValueTarget provides the context of what the markup extension is being 
            // applied to.  We can use this to get to the appropriate containing object
            IProvideValueTarget pvt = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            if (pvt == null)
                return null;
            // check if we are bound to our dependency property, 
            // and if so, return the markup extension instance
            if (pvt.TargetObject != null &&
                pvt.TargetObject.GetType().FullName == "MS.Internal.Data.DataBindEngine+DependencySource") //<--- this is kind of a hack ;) 
                return this;
            // otherwise, we will target our internal dependency property,     
            var fe = pvt.TargetObject as FrameworkElement;
            if (fe == null)
                return null;
            // Only dependency properties can hold a resource reference, so anything else yields
            // null.
            if (!(pvt.TargetProperty is DependencyProperty dp))
                return null;
            // create a standard Binding referencing any inherited settings 
            var objBinding = new Binding
            {
                Path = Path,
                XPath = XPath,
                Mode = Mode,
                UpdateSourceTrigger = UpdateTrigger,
                Converter = Converter,
                ConverterParameter = ConverterParameter,
                ConverterCulture = ConverterCulture,
                FallbackValue = GetFallbackValue(),
            };
            // RelativeSource, ElementName and Source are set only when given, because a Binding
            // accepts just one of them.
            if (RelativeSourceMode != null)
                objBinding.RelativeSource = RelativeSourceMode;
            if (ElementName != null)
                objBinding.ElementName = ElementName;
            if (Source != null)
                objBinding.Source = Source;
            // create a multibinding with our standard binding and the target dependency property, 
            // and use a custom binding converter to generate a tuple of our binding value and the target
            // dependency property; when the value changes, i.e., the binding source updated, 
            // this will invoke the OnContentChanged callback
            var mb = new MultiBinding
            {
                Converter = TupleValueConverter.Instance,
                ConverterParameter = dp,
                NotifyOnSourceUpdated = true,
            };
            mb.Bindings.Add(objBinding);
            // bind our behavior dependency property to our multibinding; 
            // anytime the binding changes, it will invoke the callback
            fe.SetBinding(ResourceValueProperty, mb);
            return null;
        }
    }
}
