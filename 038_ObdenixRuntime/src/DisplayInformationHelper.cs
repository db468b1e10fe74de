using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;

namespace Obdenix.Runtime;

/// <summary>
/// Provides helper methods to gather information about the display.
/// </summary>
internal static class DisplayInformationHelper
{
    /// <summary>
    /// Gets the bounds of the display the given window resides on.
    /// </summary>
    /// <param name="value">The window.</param>
    /// <param name="previewScreen">The index of the screen to use, if any.</param>
    /// <param name="offset">The left position of the display in device independent units.</param>
    /// <returns>The bounds of the display or an empty rectangle if it cannot be determined.</returns>
    public static Rectangle GetCurrentWorkingArea(Window value, int? previewScreen, out int offset)
    {
        try
        {
            // Stays null when no window is given, which leads to the empty-rectangle result below.
            System.Windows.Forms.Screen screen = null;
            if (value != null)
            {
                // A preview index is used only when it is within range; an index at or beyond the
                // screen count falls through to the single-monitor or handle lookup.
                if (previewScreen.HasValue && System.Windows.Forms.Screen.AllScreens.Length > previewScreen.Value)
                {
                    screen = System.Windows.Forms.Screen.AllScreens[previewScreen.Value];
                }
                else if (SystemInformation.MonitorCount == 1)
                {
                    screen = System.Windows.Forms.Screen.PrimaryScreen;
                }
                else
                {
                    // With several monitors the screen is found from the native window handle, so
                    // the window must already have a handle for this to be accurate.
                    screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(value).Handle);
                }
            }

            if (screen == null)
            {
                offset = 0;
                return new Rectangle();
            }

            var source = PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow);
            // M11 of the from-device transform is the horizontal device-to-DIP factor; for example
            // at 150% scaling it is 0.6667, so a screen starting at 2880 pixels gives an offset of
            // 1920.
            var ratio = source?.CompositionTarget == null ? 1 : source.CompositionTarget.TransformFromDevice.M11;
            
            var r = screen.Bounds;
            offset = (int)(r.Left * ratio);

            // Only the offset is converted to device independent units; the returned bounds stay
            // in device pixels.
            return screen.Bounds;
        }
        catch (Exception)
        {
            offset = 0;
            return new Rectangle();
        }
    }
}
