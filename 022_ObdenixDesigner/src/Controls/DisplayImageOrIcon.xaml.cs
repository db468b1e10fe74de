using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    public partial class DisplayImageOrIcon : UserControl
    {
        /// <summary>
        /// The default is an empty string, for which UpdateSource shows neither element, so nothing
        /// is displayed until Source is set.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register(
                "Source",
                typeof(object),
                typeof(DisplayImageOrIcon),
                new PropertyMetadata(string.Empty, OnSourcePropertyChanged, CoerceIcon));
        
        public static readonly DependencyProperty IconWidthProperty = 
            DependencyProperty.Register("IconWidth", typeof(double), typeof(DisplayImageOrIcon), new PropertyMetadata(18.0));

        public static readonly DependencyProperty IconHeightProperty = 
            DependencyProperty.Register("IconHeight", typeof(double), typeof(DisplayImageOrIcon), new PropertyMetadata(18.0));

        private static object CoerceIcon(DependencyObject d, object value)
        {
            return value;
        }

        /// <summary>
        /// Image Source.
        /// Could be a string, like <code>Controls/Misc/sample.png</code> or an <code>BitmapImage</code>.
        /// </summary>
        public object Source
        {
            get => GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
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

        /// <summary>
        /// Method that provides notification when the image source was changed.
        /// </summary>
        /// <param name="d">Object associated with DisplayImageOrIcon.</param>
        /// <param name="e">Arguments associated with the values that were changed.</param>
        private static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DisplayImageOrIcon)d).OnSourceChanged(e.OldValue, e.NewValue);
        }

        /// <summary>
        /// Reference comparison: an equal string in a different instance is still applied again.
        /// </summary>
        protected virtual void OnSourceChanged(object oldValue, object newValue)
        {
            if (oldValue != newValue)
            {
                UpdateSource(newValue);
            }
        }

        public DisplayImageOrIcon()
        {
            InitializeComponent();
            // Applies the current Source right away, because the change callback does not run for
            // the default value.
            UpdateSource(Source);
        }

        /// <summary>
        /// Shows either the image or the icon for the given source and collapses the other one.
        /// </summary>
        private void UpdateSource(object source)
        {
            Uri sourceUri;
            switch (source)
            {
                case BitmapImage img:
                    Image.Source = img;
                    Image.Visibility = Visibility.Visible;
                    Icon.Visibility = Visibility.Collapsed;
                    return;
                // Only exact lowercase .png and .jpeg endings load as bitmaps. Other extensions,
                // such as .jpg, fall through to the icon path.
                case string {Length: > 0} str:
                    var data = str;

                    if (data is { } && (data.EndsWith(".png") || data.EndsWith(".jpeg")))
                    {
                        if (data.StartsWith("/Obdenix.Designer;component"))
                        {
                            sourceUri = new Uri(data, UriKind.Relative);
                        }
                        else
                        {
                            // Relative paths are resolved as pack resources of this assembly.
                            // Replacing "//" handles an input that starts with '/'. Example:
                            // "/Images/a.png" becomes "/Obdenix.Designer;component/Images/a.png".
                            sourceUri = new Uri($"/Obdenix.Designer;component/{data}".Replace("//", "/"), UriKind.Relative);
                        }
                        
                        Image.Source = new BitmapImage(sourceUri);
                        Image.Visibility = Visibility.Visible;
                        Icon.Visibility = Visibility.Collapsed;
                    }
                    else if (data is { } && data.StartsWith("#:"))
                    {
                        // A "#:" prefix marks inline image data, and only the text after those two
                        // characters is passed on.
                        var bitmapImage = ImageHelper.LoadFromString(data[2..]);
                        Image.Source = bitmapImage;
                        Image.Visibility = Visibility.Visible;
                        Icon.Visibility = Visibility.Collapsed;
                    }
                    else 
                    {
                        if (data is { } && data.StartsWith("/Obdenix.Designer;component"))
                        {
                            // Removes the assembly prefix so only the bare icon key is left.
                            data = data.Replace("/Obdenix.Designer;component/", string.Empty);
                        }
                        
                        Icon.Icon = data;
                        Icon.Visibility = Visibility.Visible;
                        Image.Visibility = Visibility.Collapsed;
                    }
                    break;
                default:
                    Image.Visibility = Visibility.Collapsed;
                    Icon.Visibility = Visibility.Collapsed;
                    break;
            }
        }
    }
}
