// Stand-in for CefSharp.Wpf: the Chromium browser control for WPF. A plain control with no
// rendering and no engine of its own (see the CefSharp stand-in): it keeps its address, never
// becomes initialised, and loads nothing.
using System.Windows;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class VirtualKeyboardRequestedEventArgs : EventArgs
    {
    }

    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        public static readonly DependencyProperty AddressProperty = DependencyProperty.Register(nameof(Address), typeof(string), typeof(ChromiumWebBrowser));
        public static readonly DependencyProperty IsBrowserInitializedProperty = DependencyProperty.Register(nameof(IsBrowserInitialized), typeof(bool), typeof(ChromiumWebBrowser),
            new PropertyMetadata(false, (d, e) => ((ChromiumWebBrowser)d).IsBrowserInitializedChanged?.Invoke(d, e)));

        public ChromiumWebBrowser() { }

        public ChromiumWebBrowser(string initialAddress) => Address = initialAddress;

        public string Address { get => (string)GetValue(AddressProperty); set => SetValue(AddressProperty, value); }
        public bool IsBrowserInitialized => (bool)GetValue(IsBrowserInitializedProperty);
        public bool IsDisposed { get; private set; }
        public IRequestHandler RequestHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public ILifeSpanHandler LifeSpanHandler { get; set; }

        public event DependencyPropertyChangedEventHandler IsBrowserInitializedChanged;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        public event EventHandler<LoadErrorEventArgs> LoadError;
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;
        public event EventHandler<VirtualKeyboardRequestedEventArgs> VirtualKeyboardRequested;

        public void Load(string url) => Address = url;

        public IBrowser GetBrowser() => null;

        public void LoadHtml(string html, string url) => Load(new CefSharp.Web.HtmlString(html).ToDataUriString());

        public Task<JavascriptResponse> EvaluateScriptAsync(string methodName, params object[] args) => WebBrowserExtensions.EvaluateScriptAsync(this, methodName, args);

        /// <summary>Tells the browser the screen's scale factor changed; there is no engine to tell.</summary>
        public void NotifyDpiChange(float newDpi) { }

        public void Dispose() => IsDisposed = true;
    }
}
