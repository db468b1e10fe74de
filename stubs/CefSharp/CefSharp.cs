// Stand-in for CefSharp (the Chromium Embedded Framework wrapper, not served): the browser, frame,
// request and handler interfaces, events, handler base classes and helpers that the code uses. A
// browser engine is not rebuilt: Cef.Initialize reports failure, nothing is loaded or run, and a
// script evaluation answers that no engine is there.
using System.Collections.Specialized;
using System.Text;

namespace CefSharp
{
    public enum CefReturnValue { Cancel, Continue, ContinueAsync }
    public enum UrlRequestStatus { Unknown, Success, IoPending, Canceled, Failed }
    public enum WindowOpenDisposition { Unknown, CurrentTab, SingletonTab, NewForegroundTab, NewBackgroundTab, NewPopup, NewWindow, SaveToDisk, OffTheRecord, IgnoreAction }
    public enum CefMenuCommand { NotFound = -1, Back = 100, Forward = 101, Reload = 102, Copy = 111, Paste = 112, SelectAll = 114, UserFirst = 26500 }
    [Flags] public enum CefEventFlags { None = 0, ShiftDown = 2, ControlDown = 4, AltDown = 8, LeftMouseButton = 16 }
    public enum CefErrorCode { None = 0, Aborted = -3, Failed = -2, NameNotResolved = -105, ConnectionRefused = -102 }

    public interface IFrame : IDisposable
    {
        string Url { get; }
        string Name { get; }
        bool IsMain { get; }
        void LoadUrl(string url);
        bool IsValid { get; }
    }

    public interface IBrowser : IDisposable
    {
        IFrame MainFrame { get; }
        bool IsDisposed { get; }
        void Reload(bool ignoreCache = false);
        IBrowserHost GetHost();
    }

    public interface IBrowserHost
    {
        void WasHidden(bool hidden);
    }

    public interface IRequest : IDisposable
    {
        string Url { get; set; }
        string Method { get; set; }
        NameValueCollection Headers { get; set; }
    }

    public interface IResponse
    {
        int StatusCode { get; set; }
        string MimeType { get; set; }
    }

    public interface IRequestCallback : IDisposable
    {
        void Continue(bool allow);
        void Cancel();
    }

    public interface IAuthCallback : IDisposable
    {
        void Continue(string username, string password);
        void Cancel();
    }

    public interface ICookieManager
    {
        bool DeleteCookies(string url = null, string name = null, object callback = null);
    }

    public interface ICookieAccessFilter
    {
    }

    public interface IResourceHandler
    {
    }

    public interface IResponseFilter
    {
    }

    public interface IPopupFeatures
    {
    }

    public interface IWindowInfo
    {
    }

    public interface IBrowserSettings
    {
    }

    public interface IContextMenuParams
    {
    }

    public interface IMenuModel
    {
        bool Clear();
    }

    public interface IRunContextMenuCallback
    {
        void Cancel();
    }

    public interface IResourceRequestHandler
    {
        ICookieAccessFilter GetCookieAccessFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request);
        CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback);
        IResourceHandler GetResourceHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request);
        void OnResourceRedirect(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, ref string newUrl);
        bool OnResourceResponse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response);
        IResponseFilter GetResourceResponseFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response);
        void OnResourceLoadComplete(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength);
        bool OnProtocolExecution(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request);
    }

    public interface IRequestHandler
    {
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
        bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
        void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame);
        bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    public interface ILifeSpanHandler
    {
        bool DoClose(IWebBrowser chromiumWebBrowser, IBrowser browser);
        void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser);
        void OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser);
        bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser);
    }

    public class FrameLoadEndEventArgs(IFrame frame) : EventArgs
    {
        public IFrame Frame { get; } = frame;
    }

    public class LoadErrorEventArgs(CefErrorCode errorCode, string errorText, string failedUrl) : EventArgs
    {
        public CefErrorCode ErrorCode { get; } = errorCode;
        public string ErrorText { get; } = errorText;
        public string FailedUrl { get; } = failedUrl;
    }

    public class LoadingStateChangedEventArgs(bool isLoading) : EventArgs
    {
        public bool IsLoading { get; } = isLoading;
    }

    public class ConsoleMessageEventArgs(string message) : EventArgs
    {
        public string Message { get; } = message;
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
    }

    /// <summary>A browser control as the handlers and helpers see it.</summary>
    public interface IWebBrowser : IDisposable
    {
        string Address { get; }
        bool IsBrowserInitialized { get; }
        bool IsDisposed { get; }
        IRequestHandler RequestHandler { get; set; }
        IContextMenuHandler MenuHandler { get; set; }
        ILifeSpanHandler LifeSpanHandler { get; set; }
        event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        event EventHandler<LoadErrorEventArgs> LoadError;
        event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;
        void Load(string url);
        IBrowser GetBrowser();
    }

    public abstract class CefSettingsBase
    {
        public string CachePath { get; set; }
        public string RootCachePath { get; set; }
        public string UserAgent { get; set; }
        public IDictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
    }

    public class CefSettings : CefSettingsBase
    {
    }

    /// <summary>The global engine. Chromium is not here, so initialising it fails.</summary>
    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        public static bool Initialize(CefSettingsBase settings) => IsInitialized = false;

        public static void Shutdown() => IsInitialized = false;

        public static ICookieManager GetGlobalCookieManager(object callback = null) => null;
    }

    public static class AsyncExtensions
    {
        public static Task<int> DeleteCookiesAsync(this ICookieManager cookieManager, string url = null, string name = null) => Task.FromResult(0);
    }

    public static class WebBrowserExtensions
    {
        private static JavascriptResponse NoEngine() => new() { Success = false, Message = "No browser engine is available." };

        public static Task<JavascriptResponse> EvaluateScriptAsync(this IWebBrowser browser, string methodName, params object[] args) => Task.FromResult(NoEngine());

        public static Task<JavascriptResponse> EvaluateScriptAsPromiseAsync(this IWebBrowser browser, string script, TimeSpan? timeout = null) => Task.FromResult(NoEngine());

        public static void LoadHtml(this IWebBrowser browser, string html, string url = "http://rendering/") => browser.Load(new Web.HtmlString(html).ToDataUriString());

        public static void Reload(this IWebBrowser browser, bool ignoreCache = false) => browser.GetBrowser()?.Reload(ignoreCache);
    }
}

namespace CefSharp.Handler
{
    /// <summary>Request handler base; each hook keeps the browser's default behaviour.</summary>
    public class RequestHandler : IRequestHandler
    {
        protected virtual IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling) => null;

        protected virtual bool OnOpenUrlFromTab(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture) => false;

        protected virtual bool GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback) => false;
    }

    public class ResourceRequestHandler : IResourceRequestHandler
    {
        ICookieAccessFilter IResourceRequestHandler.GetCookieAccessFilter(IWebBrowser w, IBrowser b, IFrame f, IRequest r) => GetCookieAccessFilter(w, b, f, r);
        CefReturnValue IResourceRequestHandler.OnBeforeResourceLoad(IWebBrowser w, IBrowser b, IFrame f, IRequest r, IRequestCallback c) => OnBeforeResourceLoad(w, b, f, r, c);
        IResourceHandler IResourceRequestHandler.GetResourceHandler(IWebBrowser w, IBrowser b, IFrame f, IRequest r) => GetResourceHandler(w, b, f, r);
        void IResourceRequestHandler.OnResourceRedirect(IWebBrowser w, IBrowser b, IFrame f, IRequest r, IResponse s, ref string newUrl) => OnResourceRedirect(w, b, f, r, s, ref newUrl);
        bool IResourceRequestHandler.OnResourceResponse(IWebBrowser w, IBrowser b, IFrame f, IRequest r, IResponse s) => OnResourceResponse(w, b, f, r, s);
        IResponseFilter IResourceRequestHandler.GetResourceResponseFilter(IWebBrowser w, IBrowser b, IFrame f, IRequest r, IResponse s) => GetResourceResponseFilter(w, b, f, r, s);
        void IResourceRequestHandler.OnResourceLoadComplete(IWebBrowser w, IBrowser b, IFrame f, IRequest r, IResponse s, UrlRequestStatus st, long l) => OnResourceLoadComplete(w, b, f, r, s, st, l);
        bool IResourceRequestHandler.OnProtocolExecution(IWebBrowser w, IBrowser b, IFrame f, IRequest r) => OnProtocolExecution(w, b, f, r);

        protected virtual ICookieAccessFilter GetCookieAccessFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request) => null;
        protected virtual CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback) => CefReturnValue.Continue;
        protected virtual IResourceHandler GetResourceHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request) => null;
        protected virtual void OnResourceRedirect(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, ref string newUrl) { }
        protected virtual bool OnResourceResponse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response) => false;
        protected virtual IResponseFilter GetResourceResponseFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response) => null;
        protected virtual void OnResourceLoadComplete(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength) { }
        protected virtual bool OnProtocolExecution(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request) => false;
    }
}

namespace CefSharp.Web
{
    /// <summary>HTML text that can be turned into a base64 data: URI.</summary>
    public class HtmlString(string html, bool base64Encode = false)
    {
        public string Html { get; } = html;

        public string ToDataUriString() => "data:text/html;base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes(Html ?? string.Empty));
    }
}
