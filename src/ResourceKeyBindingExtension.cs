/*
 * A XAML markup extension that points a dependency property at a resource whose key comes from a
 * data binding. ProvideValue builds an ordinary Binding from the extension's binding-style
 * properties. It wraps that Binding in a MultiBinding whose converter pairs the bound key with the
 * target property in a Tuple, and binds the result to the attached ResourceKeyProperty on the
 * target element. When that attached value changes, SourcePropertyChanged unpacks the tuple. It
 * then either attaches a resource reference to the real target property or resets that property to
 * its default.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

public sealed class ResourceKeyBindingExtension : MarkupExtension
{
    object? _fallbackValueObj;
    object? _sourceObj;

    public ResourceKeyBindingExtension()
    {
    }

    public ResourceKeyBindingExtension(string path)
    {
        Path = new PropertyPath(path);
    }

    // Property which we use as binding target // Name can be anything
    public static readonly DependencyProperty ResourceKeyProperty = DependencyProperty.RegisterAttached("sourceProperty", typeof(object), typeof(ResourceKeyBindingExtension), new PropertyMetadata(null, SourcePropertyChanged));

    /// <summary>
    /// Copied into the inner Binding's FallbackValue, so it is used when the key binding cannot
    /// produce a value.
    /// </summary>
    public object? GetFallbackValue() => _fallbackValueObj;

    public void SetFallbackValue(object target) => _fallbackValueObj = target;

    /// <summary>
    /// Acts only when the element is a FrameworkElement and the new value is the Tuple built by
    /// ResourceTupleConverter; any other value is ignored.
    /// </summary>
    private static void SourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Set the target property to the resource named by the bound value
        if (d is FrameworkElement frameworkElement && e.NewValue is Tuple<object, DependencyProperty> { Item1: var item1, Item2: var item2 })
        {
            if (item1 == null)
            {
                // A null key writes the property's metadata default as a local value, which
                // replaces any earlier resource reference.
                frameworkElement.SetValue(item2, item2.GetMetadata(frameworkElement).DefaultValue);
            }
            else
            {
                // The key is the bound value's string form. For example, a bound value of
                // "AccentBrush" makes the property track the resource with that key and update
                // when the resource changes.
                frameworkElement.SetResourceReference(item2, item1.ToString());
            }
        }
    }

    /// <summary>
    /// Shared, one-way converter. ConvertBack is not supported, so the key binding cannot push
    /// values back to its source.
    /// </summary>
    private sealed class ResourceTupleConverter : IMultiValueConverter
    {
        public static readonly ResourceTupleConverter Instance = new();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values[0] is the only inner binding, the one ProvideValue adds. The parameter is the
            // target property that ProvideValue passes as ConverterParameter.
            return Tuple.Create(values[0], (DependencyProperty)parameter);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Returns null in every case except template setup, so the target property gets its real value
    /// only through SourcePropertyChanged.
    /// </summary>
    public override object? ProvideValue(IServiceProvider serviceProvider)
    {
        if (serviceProvider.GetService(typeof(IProvideValueTarget)) is not IProvideValueTarget provideValueTarget)
        {
            return null;
        }

        // Inside a template the target is WPF's shared placeholder. Returning the extension itself
        // defers evaluation until the template is applied to a real element.
        if (provideValueTarget.TargetObject != null && provideValueTarget.TargetObject.GetType().FullName == "System.Windows.SharedDp")
        {
            return this;
        }

        // Without a FrameworkElement and a dependency property there is nowhere to attach the
        // binding, so nothing is set up.
        if (provideValueTarget.TargetObject is not FrameworkElement targetObject)
        {
            return null;
        }

        if (provideValueTarget.TargetProperty is not DependencyProperty targetProperty)
        {
            return null;
        }

        Binding binding = new()
        {
            Path = Path, XPath = XPath, Mode = BindingMode, UpdateSourceTrigger = UpdateSourceTrigger,
            Converter = Converter, ConverterParameter = ConverterParameter, ConverterCulture = ConverterCulture,
            FallbackValue = GetFallbackValue()
        };

        // If there is a relative source...
        if (RelativeSource != null)
        {
            // Binding accepts only one of RelativeSource, ElementName and Source. Setting more
            // than one makes WPF throw, so callers should supply at most one.
            binding.RelativeSource = RelativeSource;
        }

        // If there is an element name that should be used as the binding source property...
        if (ElementName != null)
        {
            binding.ElementName = ElementName;
        }

        // If they set the Source property to an explicit object instead...
        if (GetSourceValue() != null)
        {
            binding.Source = GetSourceValue();
        }

        // A MultiBinding is used because its ConverterParameter can carry the target property into
        // the converter alongside the bound key.
        MultiBinding multiBinding = new()
        {
            Converter = ResourceTupleConverter.Instance,
            ConverterParameter = targetProperty,
            NotifyOnSourceUpdated = true
        };

        multiBinding.Bindings.Add(binding);
        // The binding targets the attached property, not the real target property, so changes
        // reach the target only through the property-changed callback.
        targetObject.SetBinding(ResourceKeyProperty, multiBinding);

        return null;
    }

    public object? GetSourceValue()
    {
        return _sourceObj;
    }

    public void SetSourceValue(object value)
    {
        _sourceObj = value;
    }

    /// <summary>
    /// These mirror the matching Binding properties and are copied one-to-one into the inner
    /// Binding. Path can also be set from the string constructor.
    /// </summary>
    public PropertyPath? Path { get; set; }
    [DefaultValue(null)] public string? XPath { get; set; }
    [DefaultValue(BindingMode.Default)] public BindingMode BindingMode { get; set; }
    [DefaultValue(UpdateSourceTrigger.Default)] public UpdateSourceTrigger UpdateSourceTrigger { get; set; }
    [DefaultValue(null)] public IValueConverter? Converter { get; set; }
    [DefaultValue(null)] public object? ConverterParameter { get; set; }
    [TypeConverter(typeof(CultureInfoIetfLanguageTagConverter))] [DefaultValue(null)] public CultureInfo? ConverterCulture { get; set; }
    [DefaultValue(null)] public RelativeSource? RelativeSource { get; set; }
    [DefaultValue(null)] public string? ElementName { get; set; }
}
