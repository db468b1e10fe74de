/*
 * Provides an attached ContentHostMargin property that pushes a Thickness onto the ScrollViewer
 * named PART_ContentHost inside a control's template. Setting the property runs the change
 * callback. On a loaded control the callback applies the margin at once; otherwise it defers the
 * work to the control's Loaded event.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer
{
    internal static class SfTextBoxExtensions
    {
        public static readonly DependencyProperty ContentHostMarginProperty = DependencyProperty.RegisterAttached(
            "ContentHostMargin", typeof(Thickness), typeof(SfTextBoxExtensions),
            new PropertyMetadata(default(Thickness), OnContentHostMarginChanged));

        // ReSharper disable once MemberCanBePrivate.Global
        public static void SetContentHostMargin(UIElement element, Thickness value)
        {
            element.SetValue(ContentHostMarginProperty, value);
        }

        public static Thickness GetContentHostMargin(UIElement element)
        {
            return (Thickness)element.GetValue(ContentHostMarginProperty);
        }

        /// <summary>
        /// Targets that are not Controls are ignored. Before load, the lambda captures this
        /// change's NewValue and stays subscribed, so it applies that value again on every later
        /// Loaded event.
        /// </summary>
        private static void OnContentHostMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Control control)
            {
                if (control.IsLoaded)
                {
                    ApplyMarginToContentHost(control, (Thickness)e.NewValue);
                }
                else
                {
                    control.Loaded += (sender, args) =>
                    {
                        ApplyMarginToContentHost(control, (Thickness)e.NewValue);
                    };
                }
            }
        }

        /// <summary>
        /// Does nothing if the template has no part with that name, or if the part is not a
        /// ScrollViewer.
        /// </summary>
        private static void ApplyMarginToContentHost(Control control, Thickness margin)
        {
            if (control.Template.FindName("PART_ContentHost", control) is ScrollViewer contentHostScrollViewer)
                contentHostScrollViewer.Margin = margin;
        }
    }
}
