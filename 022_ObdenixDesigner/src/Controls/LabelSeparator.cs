/*
 * A templated control that shows a single Text value, "SECTION" by default, and takes its look
 * from the theme style keyed by its own type.
 */
using System.Windows;
using Obdenix.Controls;

namespace Obdenix.Designer.Controls
{
    internal class LabelSeparator : TemplateControl
    {
        #region Members - Public 

        public static readonly DependencyProperty TextProperty;

        #endregion

        #region Constructors

        static LabelSeparator()
        {
            TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(LabelSeparator), new PropertyMetadata("SECTION"));

            // Without this override the control would use the base type's default style instead of
            // the one for LabelSeparator.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LabelSeparator), new FrameworkPropertyMetadata(typeof(LabelSeparator)));
        }

        #endregion

        #region Methods - Public

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        #endregion
    }
}
