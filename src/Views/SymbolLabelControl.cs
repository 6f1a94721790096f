/*
 * Provides a content control whose appearance comes from a default style keyed to its own type. It
 * exposes three string dependency properties that the style's template can bind to, holding a
 * symbol, a label and a block of text.
 */
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    public sealed class SymbolLabelControl : ContentControl
    {
        static SymbolLabelControl()
        {
            // Without this override the control would fall back to ContentControl's style rather
            // than a style defined for this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SymbolLabelControl), new FrameworkPropertyMetadata(typeof(SymbolLabelControl)));
        }

        /// <summary>
        /// All three properties default to null and have no change callbacks or validation.
        /// </summary>
        public static readonly DependencyProperty SymbolProperty =
            DependencyProperty.Register(nameof(Symbol), typeof(string), typeof(SymbolLabelControl), new PropertyMetadata(null));

        public string Symbol
        {
            get { return (string)GetValue(SymbolProperty); }
            set { SetValue(SymbolProperty, value); }
        }

        public static readonly DependencyProperty LabelContentProperty =
            DependencyProperty.Register(nameof(LabelContent), typeof(string), typeof(SymbolLabelControl), new PropertyMetadata(null));

        public string LabelContent
        {
            get { return (string)GetValue(LabelContentProperty); }
            set { SetValue(LabelContentProperty, value); }
        }

        public static readonly DependencyProperty TextBlockTextProperty =
            DependencyProperty.Register(nameof(TextBlockText), typeof(string), typeof(SymbolLabelControl), new PropertyMetadata(null));

        public string TextBlockText
        {
            get { return (string)GetValue(TextBlockTextProperty); }
            set { SetValue(TextBlockTextProperty, value); }
        }
    }
}
