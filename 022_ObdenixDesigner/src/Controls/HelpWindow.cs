/*
 * Base window that replaces the caption's minimize and maximize buttons with the Windows
 * context-help button, and opens a help address when that button is pressed. After WPF creates the
 * native window, the override rewrites the window styles through user32 and hooks the message
 * loop. The hook catches the system command the help button sends and passes HelpUrl to
 * ProcessHelper.OpenPath.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    public class HelpWindow : Window
    {
        private const uint WS_EX_CONTEXTHELP = 0x400;
        private const uint WS_MINIMIZEBOX = 0x20000;
        private const uint WS_MAXIMIZEBOX = 0x10000;
        
        private const int GWL_STYLE = -16;
        private const int GWL_EXSTYLE = -20;

        private const int SWP_NOSIZE = 0x1;
        private const int SWP_NOMOVE = 0x2;
        private const int SWP_NOZORDER = 0x4;
        private const int SWP_FRAMECHANGED = 0x20;

        /// <summary>
        /// Address opened by the help button. The constructor fills it from a resource string, and
        /// derived windows can overwrite it.
        /// </summary>
        protected string HelpUrl
        {
            get { return (string)GetValue(HelpUrlProperty); }
            set { SetValue(HelpUrlProperty, value); }
        }

        [DllImport("user32.dll")]
        private static extern uint GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, uint newStyle);

        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

        protected static readonly DependencyProperty HelpUrlProperty =
            DependencyProperty.Register(nameof(HelpUrl), typeof(string), typeof(HelpWindow));

        public HelpWindow()
        {
            HelpUrl = ResourcesHelper.GetValue("_General_Https_help_obdenix_com_en_");
        }

        /// <summary>
        /// Runs once the native handle exists, which is the earliest point at which GetWindowLong,
        /// SetWindowLong and AddHook can act on it.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // Get the window handle.
            var hwnd = new WindowInteropHelper(this).Handle;
            // Windows shows the context-help button only when the minimize and maximize boxes are
            // absent, so both bits are cleared before the extended style is set.
            var styleNum = GetWindowLong(hwnd, GWL_STYLE);
            styleNum &= ~(WS_MINIMIZEBOX | WS_MAXIMIZEBOX);
            SetWindowLong(hwnd, GWL_STYLE, styleNum);

            // Change the extended window style to include WS_EX_CONTEXTHELP.
            styleNum = GetWindowLong(hwnd, GWL_EXSTYLE);
            styleNum |= WS_EX_CONTEXTHELP;
            SetWindowLong(hwnd, GWL_EXSTYLE, styleNum);

            // A frame style changed with SetWindowLong is not redrawn until SWP_FRAMECHANGED is
            // sent. The other three flags keep size, position and Z order as they are.
            SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOZORDER | SWP_FRAMECHANGED);

            // Hook window messages.
            var hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            hwndSource?.AddHook(HelpHook);
        }

        private const int WM_SYSCOMMAND = 0x112;
        private const int SC_CONTEXTHELP = 0xF180;

        private IntPtr HelpHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SYSCOMMAND)
            {
                // Windows uses the low four bits of the system command code itself, so they are
                // masked off before the comparison.
                int sc = (int)wParam & 0xFFF0;
                if (sc == SC_CONTEXTHELP)
                {
                    // Marking the message handled keeps the default window procedure from also
                    // acting on the help command.
                    ProcessHelper.OpenPath(HelpUrl);
                    handled = true;
                }
            }
            return IntPtr.Zero;
        }

    }
}
