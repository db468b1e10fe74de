namespace Obdenix.Designer.Controls
{
    using CefSharp;
    using Obdenix.Designer.DataModels;
    using System;

    /// <summary>
    /// Handler for request events of a web view item.
    /// </summary>
    internal class WebViewCefItemRequestHandler : CefSharp.Handler.RequestHandler, IDisposable
    {
        // The origin of the Chromium built-in PDF viewer extension.
        private const string PdfExtensionOrigin = "chrome-extension://mhjfbmdgcfjbbpaeojofohoefgiehjai";
        private const string ChromeResourcesPrefix = "chrome://resources/";

        private readonly WebViewCefItemResourceRequestHandler _resourceRequestHandler;

        /// <summary>
        /// Gets or sets the emulation mode.
        /// </summary>
        public DataModels.WebModes WebMode
        {
            get => this._resourceRequestHandler.WebMode;

            set { this._resourceRequestHandler.WebMode = value; }
        }

        /// <summary>
        /// Gets or sets the user authentication information.
        /// </summary>
        public WebViewAuthentication Authentication { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebViewCefItemRequestHandler" /> class.
        /// </summary>
        public WebViewCefItemRequestHandler()
            : this(DataModels.WebModes.Phone, new WebViewAuthentication())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebViewCefItemRequestHandler" /> class.
        /// </summary>
        /// <param name="authentication">The authentication protocol.</param>
        public WebViewCefItemRequestHandler(WebViewAuthentication authentication)
            : this(DataModels.WebModes.Phone, authentication)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebViewCefItemRequestHandler" /> class.
        /// </summary>
        /// <param name="webMode">The emulation mode.</param>
        /// <param name="authentication">The authentication protocol.</param>
        public WebViewCefItemRequestHandler(DataModels.WebModes webMode, WebViewAuthentication authentication)
        {
            this._resourceRequestHandler = new WebViewCefItemResourceRequestHandler(webMode);
            this.Authentication = authentication;
        }

        /// <summary>
        /// Returns the resouce request handle.
        /// </summary>
        /// <param name="chromiumWebBrowser">The web browser.</param>
        /// <param name="browser">The browser.</param>
        /// <param name="frame">The current frame.</param>
        /// <param name="request">The request.</param>
        /// <param name="isNavigation">if set to <c>true</c> [is navigation].</param>
        /// <param name="isDownload">if set to <c>true</c> [is download].</param>
        /// <param name="requestInitiator">The request initiator.</param>
        /// <param name="disableDefaultHandling">if set to <c>true</c> [disable default handling].</param>
        /// <returns>The resource request handler.</returns>
        protected override IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser,
            IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload,
            string requestInitiator, ref bool disableDefaultHandling)
        {
            // Matching is case-insensitive because both the URL and the initiator are lowercased.
            // A null URL counts as empty and is therefore not blocked.
            var url = request.Url?.ToLowerInvariant() ?? string.Empty;
            var initiator = requestInitiator?.ToLowerInvariant() ?? string.Empty;

            if (url.StartsWith("file://") || url.StartsWith("javascript:") || url.StartsWith("blob:") ||
                url.StartsWith("chrome://") || url.StartsWith("devtools://"))
            {
                // Internal requests are blocked, except those the built-in PDF viewer extension makes for its own
                // resources.
                if (IsAllowedInternalPdfViewerRequest(url, initiator))
                {
                    return this._resourceRequestHandler;
                }

                // Returning null with default handling disabled cancels the request.
                disableDefaultHandling = true;
                return null;
            }

            return this._resourceRequestHandler;
        }

        /// <summary>
        /// Returns whether an internal (file://, javascript:, blob:, chrome://, devtools://) request should still be
        /// handled normally instead of being blocked, because it belongs to the Chromium PDF viewer extension.
        /// </summary>
        private static bool IsAllowedInternalPdfViewerRequest(string url, string initiator)
        {
            // Only the PDF viewer extension itself may load its internal chrome:// resources and its own files.
            if (!initiator.Equals(PdfExtensionOrigin, StringComparison.Ordinal))
            {
                return false;
            }

            return url.StartsWith(ChromeResourcesPrefix, StringComparison.Ordinal) ||
                   url.StartsWith(PdfExtensionOrigin, StringComparison.Ordinal);
        }

        /// <summary>
        /// Called when open url is opening from a tab.
        /// </summary>
        /// <param name="wb">The web browser.</param>
        /// <param name="b">The browser.</param>
        /// <param name="f">The frame.</param>
        /// <param name="targetUrl">The target URL.</param>
        /// <param name="d">The disposition.</param>
        /// <param name="userGesture">The user gesture.</param>
        /// <returns>true to cancel the navigation.</returns>
        protected override bool OnOpenUrlFromTab(IWebBrowser wb, IBrowser b, IFrame f, string targetUrl,
            WindowOpenDisposition d, bool userGesture)
        {
            var url = targetUrl?.ToLowerInvariant() ?? string.Empty;

            // Returning true cancels opening internal-scheme URLs from a tab, using the same
            // schemes blocked above.
            return url.StartsWith("file://") || url.StartsWith("javascript:") || url.StartsWith("blob:") ||
                   url.StartsWith("chrome://") || url.StartsWith("devtools://");
        }

        /// <summary>
        /// Called to retrieve the credentials information for the website.
        /// </summary>
        /// <param name="chromiumWebBrowser">The web browser.</param>
        /// <param name="browser">The browser.</param>
        /// <param name="originUrl">The origin URL.</param>
        /// <param name="isProxy">if set to <c>true</c> this is a proxy.</param>
        /// <param name="host">The host.</param>
        /// <param name="port">The port.</param>
        /// <param name="realm">The realm.</param>
        /// <param name="scheme">The scheme.</param>
        /// <param name="callback">The callback.</param>
        /// <returns>Always true.</returns>
        protected override bool GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser,
            string originUrl, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
        {
            // For other authentication types the callback is cancelled, while true is still
            // returned. The credentials go only to the host the view shows, never to a proxy; a
            // view without a host in its address (the widget's own HTML) answers any host.
            Uri.TryCreate(chromiumWebBrowser?.Address, UriKind.Absolute, out var address);
            if ((this.Authentication.Type == WebViewAuthenticationType.BasicAuth ||
                this.Authentication.Type == WebViewAuthenticationType.WindowsAuth)
                && !isProxy
                && (string.IsNullOrEmpty(address?.Host) || string.Equals(address.Host, host, StringComparison.OrdinalIgnoreCase)))
            {
                callback.Continue(this.Authentication.Username, this.Authentication.Password);
            }
            else
            {
                callback.Cancel();
            }

            // Returning true means the request keeps waiting for the callback.
            return true;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
