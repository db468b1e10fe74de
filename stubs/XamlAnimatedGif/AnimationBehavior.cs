// Stand-in for XamlAnimatedGif (animated GIFs in WPF Image controls, not served): the attached
// source stream property the code sets. The image shows the first frame only; nothing is animated.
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

        public static Stream GetSourceStream(DependencyObject obj) => (Stream)obj.GetValue(SourceStreamProperty);
        public static void SetSourceStream(DependencyObject obj, Stream value) => obj.SetValue(SourceStreamProperty, value);

        private static void OnSourceStreamChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Image image && e.NewValue is Stream stream)
                image.Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
        }
    }
}
