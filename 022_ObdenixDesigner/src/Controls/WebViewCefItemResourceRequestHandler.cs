namespace Obdenix.Designer.Controls
{
    using CefSharp;
    using Obdenix.Designer.DataModels;
    using System;

    /// <summary>
    /// Handler for resource request events of a web view item.
    /// </summary>
    internal class WebViewCefItemResourceRequestHandler : IResourceRequestHandler, IDisposable
    {
        /// <summary>
        /// Gets or sets the emulation mode.
        /// </summary>
        public WebModes WebMode { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebViewCefItemResourceRequestHandler" /> class.
        /// </summary>
        /// <param name="webMode">The emulation mode.</param>
        public WebViewCefItemResourceRequestHandler(WebModes webMode)
        {
            // The mode is only stored here. None of the handlers shown here read it.
            this.WebMode = webMode;
        }

        /// <summary>
        /// Called before browser resource loading begins.
        /// </summary>
        /// <param name="chromiumWebBrowser">The web browser.</param>
        /// <param name="browser">The browser.</param>
        /// <param name="frame">The current frame.</param>
        /// <param name="request">The request.</param>
        /// <param name="callback">The request callback.</param>
        /// <returns>Returns CefReturnValue.</returns>
        public CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
        {
            // Every resource load continues unchanged.
            return CefReturnValue.Continue;
        }

        /// <summary>
        /// Called before browser resource request handled.
        /// </summary>
        /// <param name="chromiumWebBrowser">The web browser.</param>
        /// <param name="browser">The browser.</param>
        /// <param name="frame">The current frame.</param>
        /// <param name="request">The request.</param>
        /// <returns>Returns IResourceHandler.</returns>
        public IResourceHandler GetResourceHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request)
        {
            // Null means Chromium loads the resource itself.
            return null;
        }

        /// <summary>
        /// Returns a cookie filter.
        /// </summary>
        /// <param name="chromiumWebBrowser">The web browser.</param>
        /// <param name="browser">The browser.</param>
        /// <param name="frame">The current frame.</param>
        /// <param name="request">The request.</param>
        /// <returns>Returns ICookieAccessFilter.</returns>
        public ICookieAccessFilter GetCookieAccessFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request)
        {
            // Null applies no cookie filtering.
            return null;
        }

        /// <summary>
        /// Called before protocol execution.
        /// </summary>
        /// <param name="chromiumWebBrowser">The web browser.</param>
        /// <param name="browser">The browser.</param>
        /// <param name="frame">The current frame.</param>
        /// <param name="request">The request.</param>
        /// <returns>Whether to allow the operation to continue.</returns>
        public bool OnProtocolExecution(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request)
        {
            // False keeps external protocols from being executed.
            return false;
        }

        /// <summary>
        /// Called when resource load is complete.
        /// </summary>
        /// <param name="chromiumWebBrowser">The web browser.</param>
        /// <param name="browser">The browser.</param>
        /// <param name="frame">The current frame.</param>
        /// <param name="request">The request.</param>
        /// <param name="response">The response.</param>
        /// <param name="status">The status.</param>
        /// <param name="receivedContentLength">The content length.</param>
        public void OnResourceLoadComplete(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength)
        {
        }

        /// <summary>
        /// Called on the IO thread when a resource load is being redirected.
        /// </summary>
        /// <param name="chromiumWebBrowser">The web browser.</param>
        /// <param name="browser">The browser.</param>
        /// <param name="frame">The current frame.</param>
        /// <param name="request">The request.</param>
        /// <param name="response">The response.</param>
        /// <param name="newUrl">The new URL.</param>
        public void OnResourceRedirect(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, ref string newUrl)
        {
        }

        /// <summary>
        /// Called on the IO thread when a resource response is received.
        /// </summary>
        /// <param name="chromiumWebBrowser">The web browser.</param>
        /// <param name="browser">The browser.</param>
        /// <param name="frame">The current frame.</param>
        /// <param name="request">The request.</param>
        /// <param name="response">The response.</param>
        /// <returns>True if the response should be filtered, false otherwise.</returns>
        public bool OnResourceResponse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            // False means redirects and responses continue without a retry.
            return false;
        }

        /// <summary>
        /// Returns a response filter.
        /// </summary>
        /// <param name="chromiumWebBrowser">The web browser.</param>
        /// <param name="browser">The browser.</param>
        /// <param name="frame">The current frame.</param>
        /// <param name="request">The request.</param>
        /// <param name="response">The response.</param>
        /// <returns>The resource response filter.</returns>
        public IResponseFilter GetResourceResponseFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            // Null leaves response bodies unfiltered.
            return null;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
