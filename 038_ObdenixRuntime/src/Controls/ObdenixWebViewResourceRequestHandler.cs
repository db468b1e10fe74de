/*
 * Implements CefSharp's per-request resource hook with defaults throughout: no cookie filter,
 * resource handler or response filter is supplied, and requests proceed unchanged. The WebMode it
 * is built with can be reassigned later.
 */
using CefSharp;
using System;

namespace Obdenix.Runtime.Controls
{
    internal class ObdenixWebViewResourceRequestHandler: IResourceRequestHandler, IDisposable
    {
        public ObdenixWebViewModes WebMode { get; set; }
        public ObdenixWebViewResourceRequestHandler(ObdenixWebViewModes webMode)
        {
            WebMode = webMode;
        }

        /// <summary>
        /// Returning null applies no cookie access filtering to this request.
        /// </summary>
        public ICookieAccessFilter GetCookieAccessFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request)
        {
            return null;
        }

        public IResourceHandler GetResourceHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request)
        {
            return null;
        }

        public IResponseFilter GetResourceResponseFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            return null;
        }

        /// <summary>
        /// Continue lets the request proceed at once without using the callback.
        /// </summary>
        public CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
        {
            return CefReturnValue.Continue;
        }

        /// <summary>
        /// Returning false means external protocol links are not launched.
        /// </summary>
        public bool OnProtocolExecution(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request)
        {
            return false;
        }

        public void OnResourceLoadComplete(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength)
        {
        }

        public void OnResourceRedirect(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, ref string newUrl)
        {
        }

        /// <summary>
        /// Returning false accepts the response without restarting or redirecting the request.
        /// </summary>
        public bool OnResourceResponse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            return false;
        }

        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
