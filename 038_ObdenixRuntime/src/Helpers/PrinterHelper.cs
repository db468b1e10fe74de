/*
 * Prints an image as a single page on the default printer. Screenshots given as a PNG stream or as
 * a WPF BitmapSource are first turned into a GDI+ Bitmap. The Bitmap is then scaled to fit the
 * page margins and centered. Errors during printing are logged rather than thrown.
 */
using Obdenix.Common.Logging;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace Obdenix.Runtime.Helpers;

internal class PrinterHelper
{
    public static void Print(MemoryStream screenshot)
    {
        Print(new Bitmap(screenshot));
    }

    public static void Print(BitmapSource source)
    {
        Print(ConvertBitmapSourceToBitmap(source));
    }

    public static void Print(Bitmap image)
    {
        var ps = new PrinterSettings();
        var pgs = new PageSettings(ps);
        // Images that are wider than they are tall print in landscape; a square image stays
        // portrait.
        pgs.Landscape = image.Width > image.Height;

        var pd = new PrintDocument
        {
            PrinterSettings = ps,
            DefaultPageSettings = pgs,
        };

        pd.PrintPage += (sender, printArgs) =>
        {
            try
            {
                var rectPrintMargins = printArgs.MarginBounds;

                // Uses one scale for both axes to fit the margins. For margins of 700×1000 and an
                // image of 1400×1000, the scale is min(0.5, 1.0) = 0.5, giving 700×500 placed 250
                // units below the top margin.
                float scale = Math.Min((float)rectPrintMargins.Width / image.Width,
                                       (float)rectPrintMargins.Height / image.Height);
                float width = image.Width * scale;
                float height = image.Height * scale;

                float left = ((float)rectPrintMargins.Width - width) / 2 + printArgs.MarginBounds.Left;
                float top = ((float)rectPrintMargins.Height - height) / 2 + printArgs.MarginBounds.Top;

                printArgs.Graphics.DrawImage(image, left, top, width, height);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while printing image.");
                // Stops the document after this page when drawing fails.
                printArgs.HasMorePages = false;
            }
        };

        try
        {
            pd.Print();
        }
        catch (Exception e)
        {
            Log.Error(e, "Error during printing process.");
        }
    }

    private static Bitmap ConvertBitmapSourceToBitmap(BitmapSource bitmapSource)
    {
        // Computes bytes per row from the source's format: a 1920-pixel-wide 32-bit source gives
        // 7680.
        int stride = bitmapSource.PixelWidth * (bitmapSource.Format.BitsPerPixel / 8);
        var pixels = new byte[stride * bitmapSource.PixelHeight];
        bitmapSource.CopyPixels(pixels, stride, 0);

        var bitmap =
            new Bitmap(bitmapSource.PixelWidth, bitmapSource.PixelHeight, PixelFormat.Format32bppRgb);

        var bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);

        Marshal.Copy(pixels, 0, bitmapData.Scan0, pixels.Length);
        bitmap.UnlockBits(bitmapData);

        // Returns a new Bitmap built from the filled, unlocked one.
        return new Bitmap(bitmap);
    }
}
