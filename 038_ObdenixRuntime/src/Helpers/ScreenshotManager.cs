/*
 * Captures the current runtime page as an in-memory PNG rendered at the display's DPI, and writes
 * such captures to disk.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Obdenix.Runtime.Helpers;

public class ScreenshotManager : IScreenshotManager
{
    /// <summary>
    /// Renders a visual into a bitmap with the DPI of the display the element is shown on,
    /// at the physical pixels the element occupies on screen.
    /// </summary>
    public static RenderTargetBitmap RenderVisualAtDisplayDpi(FrameworkElement element)
    {
        if (element == null)
            throw new ArgumentNullException(nameof(element));

        var dpi = VisualTreeHelper.GetDpi(element);
        // Converts the device-independent size to physical pixels, rounding up: 800 at a 1.5 scale
        // gives 1200, and 100.4 gives 151. The floor of 1 keeps a zero-size element from producing
        // an empty bitmap.
        int pixelWidth = Math.Max(1, (int)Math.Ceiling(element.ActualWidth * dpi.DpiScaleX));
        int pixelHeight = Math.Max(1, (int)Math.Ceiling(element.ActualHeight * dpi.DpiScaleY));

        var bitmap = new RenderTargetBitmap(pixelWidth, pixelHeight,
                                            dpi.PixelsPerInchX, dpi.PixelsPerInchY,
                                            PixelFormats.Pbgra32);
        bitmap.Render(element);

        return bitmap;
    }

    public MemoryStream CreatePngScreenshot()
    {
        // Rendering runs through the application dispatcher because WPF elements must be rendered
        // on the thread that owns them. The stream is rewound so that readers start at its
        // beginning.
        return Application.Current.Dispatcher.Invoke(() =>
        {
            var target = RenderVisualAtDisplayDpi(RuntimePage.Current);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(target));

            var memoryStream = new MemoryStream();
            encoder.Save(memoryStream);
            memoryStream.Position = 0;

            return memoryStream;
        });
    }

    /// <summary>
    /// Writes the stream's whole buffer regardless of its Position and overwrites any existing
    /// file. It then disposes the passed stream, so the caller cannot use it afterwards.
    /// </summary>
    public void SaveScreenshotAsFile(string filePath, MemoryStream str)
    {
        using (var outStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
        {
            str.WriteTo(outStream);
        }

        str.Dispose();
    }

    public void SaveScreenshotAsFile(string filePath, byte[] bytes)
    {
        File.WriteAllBytes(filePath, bytes);
    }
}
