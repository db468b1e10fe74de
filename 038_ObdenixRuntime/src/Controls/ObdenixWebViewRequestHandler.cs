/*
 * Filters a CefSharp view's requests. Resource requests and tab-opened URLs with file, javascript,
 * blob, chrome or devtools schemes are blocked and logged, except chrome resources requested by
 * the PdfExtensionOrigin initiator. Every other request goes to one shared resource handler, whose
 * web mode this class exposes. HTTP authentication challenges are answered from the stored
 * Authentication settings.
 */
using System;
using CefSharp;
using CefSharp.Handler;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime.Controls
{
    internal class ObdenixWebViewRequestHandler: RequestHandler, IDisposable
    {
        private const string PdfExtensionOrigin = "chrome-extension://mhjfbmdgcfjbbpaeojofohoefgiehjai";
        private const string ChromeResourcesPrefix = "chrome://resources/";

        /// <summary>
        /// One instance serves every allowed request, so a WebMode change applies to all later
        /// requests of this view.
        /// </summary>
        private readonly ObdenixWebViewResourceRequestHandler _resourceRequestHandler;

        public ObdenixWebViewModes WebMode
        {
            get
            {
                return _resourceRequestHandler.WebMode;
            }
            set
            {
                _resourceRequestHandler.WebMode = value;
            }
        }

        public WebViewAuthentication Authentication { get; set; }

        /// <summary>
        /// Defaults to Phone mode and a newly constructed authentication settings object.
        /// </summary>
        public ObdenixWebViewRequestHandler()
            : this(ObdenixWebViewModes.Phone, new WebViewAuthentication()) { }

        public ObdenixWebViewRequestHandler(ObdenixWebViewModes webMode, WebViewAuthentication authentication)
        {
            Authentication = authentication;
            _resourceRequestHandler = new ObdenixWebViewResourceRequestHandler(webMode);
        }

        protected override IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool iNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            // Both strings are lowercased so the prefix checks and the ordinal comparisons below
            // ignore case; a null URL or initiator becomes empty, matches no blocked scheme and
            // reaches the shared handler.
            var url = request.Url?.ToLowerInvariant() ?? string.Empty;
            var initiator = requestInitiator?.ToLowerInvariant() ?? string.Empty;

            // Block potentially unsafe or unhandled schemes
            if (url.StartsWith("file://") || url.StartsWith("javascript:") ||
                url.StartsWith("blob:") || url.StartsWith("chrome://") || url.StartsWith("devtools://"))
            {
                if (IsAllowedInternalPdfViewerRequest(url, initiator))
                {
                    return _resourceRequestHandler;
                }

                // With default handling disabled and no handler returned, CEF cancels the request
                // instead of loading it normally.
                disableDefaultHandling = true;
                Log.Error($"Blocked unsafe or restricted URL request.\n" +
                          $"→ URL: {request.Url}\n" +
                          $"→ Frame: {frame?.Name ?? "main"}\n" +
                          $"→ Navigation: {iNavigation}\n" +
                          $"→ Download: {isDownload}\n" +
                          $"→ Initiator: {requestInitiator}\n");
                return null;
            }

            return _resourceRequestHandler;
        }

        private static bool IsAllowedInternalPdfViewerRequest(string url, string initiator)
        {
            // The initiator must equal the origin exactly, not just begin with it; the constant is
            // lowercase, so it matches the lowercased input.
            if (!initiator.Equals(PdfExtensionOrigin, StringComparison.Ordinal))
            {
                return false;
            }

            return url.StartsWith(ChromeResourcesPrefix, StringComparison.Ordinal)
                || url.StartsWith(PdfExtensionOrigin, StringComparison.Ordinal);
        }

        protected override bool OnOpenUrlFromTab(IWebBrowser wb, IBrowser b, IFrame f, string targetUrl, WindowOpenDisposition d, bool userGesture)
        {
            var url = targetUrl?.ToLowerInvariant() ?? string.Empty;
            // Uses the same scheme list as resource requests but has no PDF viewer exception;
            // returning true stops the URL from opening.
            if (url.StartsWith("file://") || url.StartsWith("javascript:") ||
               url.StartsWith("blob:") || url.StartsWith("chrome://") || url.StartsWith("devtools://"))
            {
                // Blockieren unsicherer URLs
                Log.Error($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] Blocked unsafe navigation attempt.\n" +
                          $"→ URL: {targetUrl}\n" +
                          $"→ WindowDisposition: {d}\n" +
                          $"→ UserGesture: {userGesture}\n" +
                          $"→ Frame: {f?.Name ?? "main"}\n");
                return true;
            }
            // Allow navigations to proceed
            return false;
        }

        protected override bool GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
        {
            // The stored credentials go only to the host the view shows, never to a proxy; a view
            // without a host in its address (the widget's own HTML) answers any host it reaches.
            Uri.TryCreate(chromiumWebBrowser?.Address, UriKind.Absolute, out var address);
            // Any other authentication type cancels. If Address is missing or not absolute,
            // address stays null and the host check passes. The host comparison ignores case, so a
            // challenge from HOST matches a view at host.
            if ((this.Authentication.Type == WebViewAuthenticationType.BasicAuth
                || this.Authentication.Type == WebViewAuthenticationType.WindowsAuth)
                && !isProxy
                && (string.IsNullOrEmpty(address?.Host) || string.Equals(address.Host, host, StringComparison.OrdinalIgnoreCase)))
            {
                callback.Continue(this.Authentication.Username, this.Authentication.Password);
            }
            else
            {
                callback.Cancel();
            }
            
            // Returning true tells CEF the callback answers the challenge; here Continue or Cancel
            // settles it before returning.
            return true;
        }

        public void Dispose()
        {
        }
    }
}
