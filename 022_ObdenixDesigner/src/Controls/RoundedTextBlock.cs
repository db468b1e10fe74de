/*
 * A lookless WPF control that exposes Text, CornerRadius and TextWrapping as dependency properties
 * and leaves their display to the style chosen by its default style key.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    public class RoundedTextBlock : Control
    {
        /// <summary>
        /// Defaults to an empty string, not null.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(RoundedTextBlock), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Defaults to zero on every corner, so corners are square unless set.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
                DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(RoundedTextBlock), new PropertyMetadata(new CornerRadius(0)));

        /// <summary>
        /// Defaults to NoWrap, which keeps the text on one line unless changed.
        /// </summary>
        public static readonly DependencyProperty TextWrappingProperty =
                DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(RoundedTextBlock), new PropertyMetadata(TextWrapping.NoWrap));

        static RoundedTextBlock()
        {
            // Makes WPF apply the style keyed by this type, whose template must bind the three
            // properties.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RoundedTextBlock), new FrameworkPropertyMetadata(typeof(RoundedTextBlock)));
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public TextWrapping TextWrapping
        {
            get => (TextWrapping)GetValue(TextWrappingProperty);
            set => SetValue(TextWrappingProperty, value);
        }
    }
}
