/*
 * Holds an arbitrary object in a bindable Data property. As a Freezable it can be declared in XAML
 * resources, and CreateInstanceCore supplies a new instance when WPF clones it.
 */
using System.Windows;

namespace Views;

public sealed class ObjectHolder : Freezable
{
    public ObjectHolder()
    {

    }


    public static readonly DependencyProperty DataProperty =
        DependencyProperty.Register(
            "Data",
            typeof(object),
            typeof(ObjectHolder),
            new UIPropertyMetadata((PropertyChangedCallback?)null));


    protected override Freezable CreateInstanceCore()
    {
        return new ObjectHolder();
    }


    public object? Data
    {
        get => GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }
}
