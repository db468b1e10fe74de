// Stand-in for XamlAnimatedGif (animated GIFs in WPF Image controls, not served): the attached
// source properties the code sets. The image shows the first frame only; nothing is animated.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace XamlAnimatedGif
{
    public static class AnimationBehavior
    {
        public static readonly DependencyProperty SourceStreamProperty = DependencyProperty.RegisterAttached("SourceStream", typeof(Stream), typeof(AnimationBehavior),
            new PropertyMetadata(null, OnSourceStreamChanged));
        public static readonly DependencyProperty SourceUriProperty = DependencyProperty.RegisterAttached("SourceUri", typeof(Uri), typeof(AnimationBehavior),
            new PropertyMetadata(null, OnSourceUriChanged));

        public static Stream GetSourceStream(DependencyObject obj) => (Stream)obj.GetValue(SourceStreamProperty);
        public static void SetSourceStream(DependencyObject obj, Stream value) => obj.SetValue(SourceStreamProperty, value);
        public static Uri GetSourceUri(DependencyObject obj) => (Uri)obj.GetValue(SourceUriProperty);
        public static void SetSourceUri(DependencyObject obj, Uri value) => obj.SetValue(SourceUriProperty, value);

        private static void OnSourceStreamChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Image image && e.NewValue is Stream stream)
                image.Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
        }

        private static void OnSourceUriChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Image image && e.NewValue is Uri uri)
                image.Source = new BitmapImage(uri);
        }
    }
}
