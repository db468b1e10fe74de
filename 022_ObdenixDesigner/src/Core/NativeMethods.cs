/*
 * Declares user32 calls to read and write window style bits and to reposition or refresh a window,
 * plus the gdi32 call that frees a GDI object, together with the Win32 constants they take. After
 * style bits change, SetWindowPos with SWP_FRAMECHANGED makes the window redraw its frame.
 */
using System;
using System.Runtime.InteropServices;

namespace Obdenix.Designer.Core
{
    internal class NativeMethods
    {
        /// <summary>
        /// Index values for GetWindowLong and SetWindowLong: -16 selects the normal style, and -20
        /// the extended style.
        /// </summary>
        public const int GWL_STYLE = -16;
        public const int GWL_EXSTYLE = -20;

        /// <summary>
        /// Clearing this style bit removes the window's system menu, including its close button.
        /// </summary>
        public const int WS_SYSMENU = 0x80000;

        public const int WS_EX_DLGMODALFRAME = 0x00000001;

        /// <summary>
        /// Combining NOSIZE, NOMOVE, NOZORDER and FRAMECHANGED gives 0x27, which lets SetWindowPos
        /// apply a style change without moving, resizing or reordering the window.
        /// </summary>
        public const int SWP_NOSIZE = 0x0001;

        public const int SWP_NOMOVE = 0x0002;

        public const int SWP_NOZORDER = 0x0004;

        public const int SWP_FRAMECHANGED = 0x0020;

        /// <summary>
        /// Only this import sets SetLastError, so Marshal.GetLastWin32Error is meaningful only
        /// after a call to it.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

        /// <summary>
        /// Frees a GDI handle; each handle should be deleted exactly once.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
    }
}
