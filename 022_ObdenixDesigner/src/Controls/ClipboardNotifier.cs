using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace Obdenix.Designer
{
    /// <summary>
    /// Raises <see cref="ClipboardUpdated"/> whenever the system clipboard content changes, so
    /// dialogs can enable or disable their paste commands. Windows reports the change to a hidden
    /// message-only window registered with AddClipboardFormatListener while anyone listens.
    /// </summary>
    internal static class ClipboardNotifier
    {
        private const int WM_CLIPBOARDUPDATE = 0x031D;
        private static readonly IntPtr HWND_MESSAGE = new IntPtr(-3);

        private static EventHandler _clipboardUpdated;
        private static HwndSource _source;

        public static event EventHandler ClipboardUpdated
        {
            add
            {
                _clipboardUpdated += value;
                EnsureListening();
            }
            remove
            {
                _clipboardUpdated -= value;
                if (_clipboardUpdated == null)
                {
                    StopListening();
                }
            }
        }

        private static void EnsureListening()
        {
            if (_source != null)
            {
                return;
            }

            var parameters = new HwndSourceParameters("ClipboardNotifier") { ParentWindow = HWND_MESSAGE, WindowStyle = 0 };
            _source = new HwndSource(parameters);
            _source.AddHook(WndProc);
            AddClipboardFormatListener(_source.Handle);
        }

        private static void StopListening()
        {
            if (_source == null)
            {
                return;
            }

            RemoveClipboardFormatListener(_source.Handle);
            _source.RemoveHook(WndProc);
            _source.Dispose();
            _source = null;
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_CLIPBOARDUPDATE)
            {
                _clipboardUpdated?.Invoke(null, EventArgs.Empty);
            }

            return IntPtr.Zero;
        }

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool AddClipboardFormatListener(IntPtr hwnd);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool RemoveClipboardFormatListener(IntPtr hwnd);
    }
}
