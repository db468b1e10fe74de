/*
 * Control carrying an icon key and its size as dependency properties, with defaults of an empty
 * string and 20 by 20. DataDebuggerExplorerPositionToMarginConverter looks for instances of this
 * type in the visual tree and measures their ActualWidth, falling back to Width, to compute a row
 * margin.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Controls.DataDebugger
{
    internal class DataDebuggerTreeViewIcon : Control
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(string), typeof(DataDebuggerTreeViewIcon), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IconWidthProperty = DependencyProperty.Register("IconWidth", typeof(double), typeof(DataDebuggerTreeViewIcon), new PropertyMetadata(20.0));

        public static readonly DependencyProperty IconHeightProperty = DependencyProperty.Register("IconHeight", typeof(double), typeof(DataDebuggerTreeViewIcon), new PropertyMetadata(20.0));

        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public double IconWidth
        {
            get => (double)GetValue(IconWidthProperty);
            set => SetValue(IconWidthProperty, value);
        }

        public double IconHeight
        {
            get => (double)GetValue(IconHeightProperty);
            set => SetValue(IconHeightProperty, value);
        }
    }
}
