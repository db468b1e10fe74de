/*
 * An image that turns grey and faint while disabled. Disabling it reloads its source from the
 * source's string form as a URI, shows a Gray32Float copy, masks it with the original to keep the
 * transparent areas, and sets opacity to 0.2. Enabling it puts back the bitmap inside the
 * converted one and resets the mask and opacity.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Obdenix.Designer.Controls
{
    internal class GreyableImage : Image
    {
        static GreyableImage()
        {
            // Changes the IsEnabled metadata for this type only, adding the handler below with a
            // default of true.
            IsEnabledProperty.OverrideMetadata(typeof(GreyableImage), new FrameworkPropertyMetadata(true, OnGreyScaleImageIsEnabledPropertyChanged));
        }

        private static void OnGreyScaleImageIsEnabledPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var target = source as GreyableImage;
            var isEnable = Convert.ToBoolean(args.NewValue);

            if (target != null)
            {
                if (!isEnable)
                {
                    if (target.Source != null)
                    {
                        // Source.ToString() must yield a URI that the Uri constructor accepts, or
                        // this throws.
                        var image = new BitmapImage(new Uri(target.Source.ToString()));
                        target.Source = new FormatConvertedBitmap(image, PixelFormats.Gray32Float, null, 0);
                        target.OpacityMask = new ImageBrush(image);
                        target.Opacity = 0.2;
                    }
                }
                else
                {
                    if (target.Source is FormatConvertedBitmap converted)
                    {
                        // Puts back the reloaded bitmap, not the Source object that was set before
                        // disabling.
                        target.Source = converted.Source;
                    }
                    target.OpacityMask = null;
                    target.Opacity = 1;
                }
            }
        }
    }
}
