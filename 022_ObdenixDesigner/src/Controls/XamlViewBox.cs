/*
 * Shows a XAML fragment given as a string, scaled to fit: the fragment is wrapped in a Viewbox and
 * parsed at run time whenever Xaml changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Obdenix.Designer.Controls
{
    internal class XamlViewBox : Grid
    {
        public static readonly DependencyProperty XamlProperty = DependencyProperty.Register(
            nameof(Xaml), typeof(string), typeof(XamlViewBox),
            new PropertyMetadata(default(string), OnXamlPropertyChanged));

        private static void OnXamlPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((XamlViewBox)d).OnXamlChanged((string)e.NewValue);
        }

        public string Xaml
        {
            get => (string)GetValue(XamlProperty);
            set => SetValue(XamlProperty, value);
        }

        protected virtual void OnXamlChanged(string newValue)
        {
            // Old content is removed first, so blank or unparsable markup leaves the grid empty.
            Children.Clear();

            if (string.IsNullOrWhiteSpace(Xaml))
                return;

            // Wrapping supplies the WPF presentation namespace and the Viewbox root, so the
            // fragment itself needs neither.
            var xaml = "<Viewbox xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">" + Xaml + "</Viewbox>";
            Viewbox content = null;
            try
            {
                content = (Viewbox)XamlReader.Parse(xaml);
            }
            catch (Exception)
            {
                return;
            }

            Children.Add(content);
        }
    }
}
