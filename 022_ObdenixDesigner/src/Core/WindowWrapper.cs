using System;
using System.Windows;
using System.Windows.Interop;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Klasse, mit der man einem Fenster mit Interop-Funktionalität ein Fensterhandle zuordnen kann.
    /// Der Konstruktor von <see cref="WindowWrapper" /> ruft das Handle einer Fensterinstanz ab und
    /// weist es der Eigenschaft <see cref="Handle" /> zu.
    /// </summary>
    internal class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        /// <summary>
        /// Das HWND-Fensterhandle, das durch diesen Wrapper durchgeleitet oder gekapselt
        /// worden ist.
        /// </summary>
        /// <value>A <see cref="IntPtr" /> which identifies the window.</value>
        public IntPtr Handle { get; }

        /// <summary>
        /// Initialisiert eine neue Instanz des Wrappers und übergibt das Fenster,
        /// dass als Besitzer dieses Wrappers fungiert.
        /// </summary>
        /// <param name="window">
        /// Das Besitzerfenster, dessen HWND-Fensterhandle gekapselt wird.
        /// </param>
        public WindowWrapper(Window window)
        {
            // The handle is read once here; if the window has no HWND yet, for example before it
            // was shown, this stays zero and the dialog opens without a usable owner.
            this.Handle = new WindowInteropHelper(window).Handle;
        }
    }
}
