// Stand-in for CefSharp.Wpf.HwndHost: the windowed (HWND-hosted) Chromium browser for WPF. A plain
// element with no window and no engine of its own (see the CefSharp stand-in): it keeps its address,
// never becomes initialised, and loads nothing.
using System.Windows;

namespace CefSharp.Wpf.HwndHost
{
    public class ChromiumWebBrowser : FrameworkElement, IWebBrowser
    {
        public ChromiumWebBrowser() { }

        public string Address { get; set; }
        public bool IsBrowserInitialized => false;
        public bool IsDisposed { get; private set; }
        public IRequestHandler RequestHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public ILifeSpanHandler LifeSpanHandler { get; set; }

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        public event EventHandler<LoadErrorEventArgs> LoadError;
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;

        public void Load(string url) => Address = url;

        public IBrowser GetBrowser() => null;

        public void Dispose() => IsDisposed = true;
    }
}
