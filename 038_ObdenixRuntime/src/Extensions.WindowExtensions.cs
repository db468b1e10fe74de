using System.Windows;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime
{
	/// <summary>
	/// Contains extension methods for the <see cref="System.Windows.Window"/> class.
	/// </summary>
	static class WindowExtensions
    {

		/// <summary>
		/// Indicates whether the current window is in full screen mode.
		/// </summary>
		public static bool IsFullScreenMode(this Window value)
        {
            // Full screen means both maximized and borderless. A maximized window that still has a
            // border does not count.
            return value != null && value.WindowState == WindowState.Maximized && value.WindowStyle == WindowStyle.None;
        }

		/// <summary>
		/// Tries to enter the full screen mode of the current <see cref="Window"/> instance.
		/// </summary>
		public static bool TryEnterFullScreenMode(this Window value)
        {
            try
            {
                // Returns false for a null window, or when a setter throws; in that case the error
                // is logged.
                if (value != null)
                {
                    value.WindowState = WindowState.Maximized;
                    value.WindowStyle = WindowStyle.None;
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
            }

            return false;
        }

		/// <summary>
		/// Exits the full screen mode of the current <see cref="Window"/> instance.
		/// </summary>
		public static bool ExitFullScreenMode(this Window value)
        {
            return value.ExitFullScreenMode(Size.Empty);
        }

		/// <summary>
		/// Exits the full screen mode of the current <see cref="Window"/> instance and sets the specified <see cref="Size"/>.
		/// </summary>
		public static bool ExitFullScreenMode(this Window value, Size size)
        {
            try
            {
                if (value != null)
                {
                    // The earlier style is not remembered, so the restored window always gets
                    // ThreeDBorderWindow.
                    value.WindowState = WindowState.Normal;
                    value.WindowStyle = WindowStyle.ThreeDBorderWindow;

                    // Size.Empty keeps the current width and height.
                    if (size != Size.Empty)
                    {
                        value.Width = size.Width;
                        value.Height = size.Height;
                    }

                    return true;
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
            }

            return false;
        }
    }
}
