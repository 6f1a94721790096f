/*
 * Defines a templated content control with three string dependency properties, Symbol,
 * LabelContent and TextBlockText, for its template to bind to. Each property defaults to null.
 */
using System.Windows;
using System.Windows.Controls;

namespace Views;

public sealed class SymbolLabel : ContentControl {
    public static readonly DependencyProperty SymbolProperty;

    public static readonly DependencyProperty LabelContentProperty;

    public static readonly DependencyProperty TextBlockTextProperty;

    static SymbolLabel()
    {
        // The properties are registered once, in the static constructor, under names read from
        // resource strings. The CLR wrappers below only call GetValue and SetValue, so bindings
        // and styles skip them.
        SymbolProperty = DependencyProperty.Register(ResourceStrings.GetString(1540887751), typeof(string), typeof(SymbolLabel), new PropertyMetadata(null));
        LabelContentProperty = DependencyProperty.Register(ResourceStrings.GetString(1540887764), typeof(string), typeof(SymbolLabel), new PropertyMetadata(null));
        TextBlockTextProperty = DependencyProperty.Register(ResourceStrings.GetString(1540887783), typeof(string), typeof(SymbolLabel), new PropertyMetadata(null));
        // Overriding the default style key makes WPF look up this control's default style by the
        // SymbolLabel type.
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SymbolLabel), new FrameworkPropertyMetadata(typeof(SymbolLabel)));
    }

    public string Symbol
    {
        get
        {
            return (string)GetValue(SymbolProperty);
        }
        set
        {
            SetValue(SymbolProperty, value);
        }
    }

    public string LabelContent
    {
        get
        {
            return (string)GetValue(LabelContentProperty);
        }
        set
        {
            SetValue(LabelContentProperty, value);
        }
    }

    public string TextBlockText
    {
        get
        {
            return (string)GetValue(TextBlockTextProperty);
        }
        set
        {
            SetValue(TextBlockTextProperty, value);
        }
    }
}
