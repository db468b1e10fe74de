/*
 * Shows a Google Drive document or spreadsheet inside an embedded Chromium browser on the designer
 * surface. Loading starts when the browser finishes initializing or when the model's FileDetails
 * changes. LoadHtml then makes sure the shared CloudSession holds a working refresh token, reads
 * the mime type and embed link from the model's JSON, exchanges the refresh token for an access
 * token and navigates to the embed link. A request handler, installed once per browser, sends
 * every resource request to a single resource handler. That handler adds a Bearer Authorization
 * header to the first request after each token change, and any failure shows a small HTML status
 * page instead.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Windows;
using CefSharp;
using CefSharp.Handler;
using CefSharp.Wpf;
using Newtonsoft.Json;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    [DebuggerDisplay("Google Docs: {FileDetails}")]
    internal class GoogleDocsItem : DesignerControl<ChromiumWebBrowser, GoogleDocsInfo>
    {
        /// <summary>
        /// Defaults to an empty string, and changes are routed to the virtual hook; LoadHtml reads
        /// Model.RefreshToken, not this property.
        /// </summary>
        public static readonly DependencyProperty RefreshTokenProperty;

        public static readonly DependencyProperty DocumentNameProperty;

        /// <summary>
        /// Registered with a default of 0u and no change callback.
        /// </summary>
        public static readonly DependencyProperty RefreshTimeProperty;
        /// <summary>
        /// Used by LoadHtml to test the stored refresh token and to exchange it for an access
        /// token.
        /// </summary>
        private readonly GoogleHelper _helper = new GoogleHelper(); 
        /// <summary>
        /// Created on the first template application and reused afterwards; attached in
        /// InitializeTemplate and detached in OnUnloaded.
        /// </summary>
        private CefRasterScaleTracker _rasterScale;

        public string RefreshToken
        {
            get { return (string)GetValue(RefreshTokenProperty); }
            set { SetValue(RefreshTokenProperty, value); }
        }

        public string DocumentName
        {
            get { return (string)GetValue(DocumentNameProperty); }
            set { SetValue(DocumentNameProperty, value); }
        }

        /// <summary>
        /// Casts whatever handler the browser holds, so it gives a GoogleDocsRequestHandler only
        /// after LoadHtml has installed one.
        /// </summary>
        GoogleDocsRequestHandler RequestHandler => (GoogleDocsRequestHandler)BaseControl.RequestHandler;

        public uint RefreshTime
        {
            get => (uint)GetValue(RefreshTimeProperty);
            set => SetValue(RefreshTimeProperty, value);
        }

        /// <summary>
        /// The static callbacks cast the sender and forward old and new values to the instance
        /// hooks, which subclasses may override.
        /// </summary>
        private static void OnRefreshTokenPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GoogleDocsItem)d).OnRefreshTokenPropertyChanged((string)e.OldValue, (string)e.NewValue);
        }

        private static void OnDocumentNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GoogleDocsItem)d).OnDocumentNamePropertyChanged((string)e.OldValue, (string)e.NewValue);
        }
        
        protected virtual void OnRefreshTokenPropertyChanged(string oldValue, string newValue)
        {
        }

        protected virtual void OnDocumentNamePropertyChanged(string oldValue, string newValue)
        {
        }

        static GoogleDocsItem()
        {
            // Both string properties use an empty-string default rather than null, so unset values
            // still pass string.IsNullOrEmpty checks as empty.
            RefreshTokenProperty = DependencyProperty.Register("RefreshToken", typeof(string),
                typeof(GoogleDocsItem), new PropertyMetadata(string.Empty, new PropertyChangedCallback(OnRefreshTokenPropertyChanged)));
            DocumentNameProperty = DependencyProperty.Register("DocumentName", typeof(string),
                typeof(GoogleDocsItem), new PropertyMetadata(string.Empty, new PropertyChangedCallback(OnDocumentNamePropertyChanged)));
            RefreshTimeProperty = DependencyProperty.Register("RefeshTime", typeof(uint), typeof(GoogleDocsItem), new PropertyMetadata(0u));
            // Overriding the default style key makes WPF look up the style and template keyed by
            // this type instead of the base control's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(GoogleDocsItem),
                new FrameworkPropertyMetadata(typeof(GoogleDocsItem)));
        }

        public GoogleDocsItem()
            : this(new GoogleDocsInfo())
        {
        }

        public GoogleDocsItem(GoogleDocsInfo model)
            : base(model)
        {
        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
            // ??= keeps one tracker across template re-applications, while Attach runs on every
            // one.
            _rasterScale ??= new CefRasterScaleTracker(this, () => BaseControl);
            _rasterScale.Attach();
        }

        protected override void UpdateVisual()
        {
            // Content is loaded from the initialization event because navigation and LoadHtml need
            // a created CEF browser.
            BaseControl.IsBrowserInitializedChanged += OnBrowserLoaded;
            base.UpdateVisual();
        }

        /// <summary>
        /// With FileDetails present the document is loaded; otherwise a placeholder page is shown,
        /// provided the browser has not been disposed by OnUnloaded.
        /// </summary>
        private void OnBrowserLoaded(object sender, DependencyPropertyChangedEventArgs args)
        {       
            if (Model is not null && !string.IsNullOrEmpty(Model.FileDetails))
            {
                LoadHtml(); return;
            }       
            // The HTML string is served under the given URL, so the page has an address the
            // browser can navigate to.
            if(!BaseControl.IsDisposed) BaseControl.LoadHtml(GetHtmlMessage("No document selected"), "http://nothing");
        }
        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Detaching and unhooking come before Dispose so no scale or initialization callbacks
            // reach a disposed browser.
            base.OnUnloaded(sender, e);
            _rasterScale?.Detach();
            if (BaseControl is not null)
            {
                BaseControl.IsBrowserInitializedChanged -= OnBrowserLoaded;
                BaseControl.Dispose();
            }
        }

        private string GetHtmlMessage(string message)
        {
            // For example, "No document selected" becomes the single h1 heading of a powderblue
            // page.
            return string.Format("<!DOCTYPE html>" +
                                 "<html>" +
                                 "<body style=\"background-color:powderblue;\">" +
                                 "<h1>{0}</h1>" +
                                 "</body>" +
                                 "</html>", message);
        }

        /// <summary>
        /// Declared async void, so the whole body is wrapped in try/catch; an exception that
        /// escaped would not reach any caller.
        /// </summary>
        private async void LoadHtml()
        {
            try
            {           
                // The model's saved refresh token seeds the session only when the session has
                // none, so an existing session token takes precedence.
                if(string.IsNullOrEmpty(CloudSession.Instance.GoogleDriveToken) && !string.IsNullOrEmpty(Model.RefreshToken))
                {
                    CloudSession.Instance.GoogleDriveToken = Model.RefreshToken;
                }      
                // A missing token or a failed connection test ends here with the "Could not
                // authenticate" page, before FileDetails is parsed.
                if (string.IsNullOrEmpty(CloudSession.Instance.GoogleDriveToken) ||
                    !await _helper.TestConnectionAsync(CloudSession.Instance.GoogleDriveToken))
                {
                    if (!BaseControl.IsDisposed) BaseControl.LoadHtml(GetHtmlMessage("Could not authenticate"), "http://nothing");
                    return;
                }
                       
                //get mimetype from doc json
                dynamic doc = JsonConvert.DeserializeObject(Model.FileDetails);
                // FileDetails is expected to be JSON with mimeType and embedLink fields, read
                // dynamically here.
                string mimeType = doc.mimeType;           
                // The handler is created once per browser; later reloads only replace the access
                // token on the existing instance.
                if (BaseControl.RequestHandler is null)
                {
                    //only if not initialized
                    BaseControl.RequestHandler = new GoogleDocsRequestHandler();
                }               
           
                    if (mimeType.Equals("application/vnd.google-apps.document") && !BaseControl.IsDisposed)
                    {
                        string embedLink = doc.embedLink;
                        // The parameters are appended with "?", so the result assumes embedLink
                        // carries no query string of its own.
                        embedLink += "?widget=false&chrome=false";

                        var accessToken =
                            await _helper.GetAccessTokenFromRefreshToken(CloudSession.Instance
                                .GoogleDriveToken, System.Threading.CancellationToken.None);
                        // The flag is cleared before the new token is stored and before Address
                        // changes, so the next request of the navigation gets the fresh header.
                        RequestHandler.IsTokenSet = false;
                        RequestHandler.AccessToken = accessToken;
                        BaseControl.Address = embedLink;
                    }
                    else if (mimeType.Equals("application/vnd.google-apps.spreadsheet") && !BaseControl.IsDisposed)
                    {
                        string embedLink = doc.embedLink;
                        embedLink += "?widget=false&chrome=false";

                        var accessToken =
                            await _helper.GetAccessTokenFromRefreshToken(CloudSession.Instance
                                .GoogleDriveToken, System.Threading.CancellationToken.None);
                        RequestHandler.IsTokenSet = false;
                        RequestHandler.AccessToken = accessToken;
                        BaseControl.Address = embedLink;
                    }
                    else if (mimeType.Equals("application/vnd.google-apps.presentation") && !BaseControl.IsDisposed)
                    {
                        // Presentations get a message page; any other mime type falls through and
                        // leaves the browser showing what it already had.
                        BaseControl.LoadHtml(GetHtmlMessage("Presentations not implemented for designer preview"), "http://nothing");
                    }
            }
            catch (Exception ex)
            {
                // The full exception text goes to a message box, then the browser gets a fallback
                // page if it is still alive.
                MessageBox.Show(ex.ToString());
                if (!BaseControl.IsDisposed) BaseControl.LoadHtml(GetHtmlMessage("Could not load document"), "http://nothing");
            }       
            
        }

        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);
            // Reloads only for a FileDetails change when the session already holds a token; unlike
            // LoadHtml, it never seeds the token from the model.
            if (!string.IsNullOrEmpty(CloudSession.Instance.GoogleDriveToken) && !string.IsNullOrEmpty(Model.FileDetails) &&
                propertyName == "FileDetails")
            {
                LoadHtml();
            }
        }

       

        /// <summary>
        /// Chromium is prepared before the model is created, so a failed initialization is reported
        /// and null is returned instead of a model.
        /// </summary>
        public static ControlInfo CreateModel()
        {
            try
            {
                ChromiumHelper.TryUseChromium();
                return new GoogleDocsInfo();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(MainWindow.Current, ex);
                return null;
            }
        }

        /// <summary>
        /// Holds one resource handler for the browser's lifetime and exposes its token state, so
        /// LoadHtml can rearm the header through this object.
        /// </summary>
        public class GoogleDocsRequestHandler : RequestHandler
        {
            private readonly GoogleDocsResourceRequestHandler _resourceRequestHandler;

            public string AccessToken
            {
                get => _resourceRequestHandler.AccessToken;
                set => _resourceRequestHandler.AccessToken = value;
            }

            public bool IsTokenSet
            {
                get => _resourceRequestHandler.IsTokenSet;
                set => _resourceRequestHandler.IsTokenSet = value;
            }
        
            public GoogleDocsRequestHandler()
            {
                _resourceRequestHandler = new GoogleDocsResourceRequestHandler();
            }

            protected override IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser,
                IBrowser browser, IFrame frame, IRequest request, bool iNavigation, bool isDownload,
                string requestInitiator, ref bool disableDefaultHandling)
            {
                // The same instance is returned for every request, navigations and downloads
                // included, so AccessToken and IsTokenSet are shared across all of them.
                return _resourceRequestHandler;
            }
        }

        private class GoogleDocsResourceRequestHandler : IResourceRequestHandler, IDisposable
        {
            public string AccessToken { get; set; }

            public bool IsTokenSet { get; set; }

            public ICookieAccessFilter GetCookieAccessFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame,
                IRequest request)
            {
                // Returning null from these three getters leaves cookies, resource loading and
                // response bodies to CefSharp's default handling.
                return null;
            }

            public IResourceHandler GetResourceHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame,
                IRequest request)
            {
                return null;
            }

            public IResponseFilter GetResourceResponseFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame,
                IRequest request, IResponse response)
            {
                return null;
            }

            public CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame,
                IRequest request, IRequestCallback callback)
            {
                try
                {
                    // With no session token, or once the header has been written since the last
                    // reset, requests pass through unchanged; only one request per token gets the
                    // header.
                    if (CloudSession.Instance.GoogleDriveToken == null) return CefReturnValue.Continue;
                    if (IsTokenSet) return CefReturnValue.Continue;

                    // The value has the form "Bearer <token>", written into the
                    // request's header collection.
                    string header = "Bearer " + AccessToken;
               
                    // The collection is read, changed and assigned back to request.Headers so the
                    // new Authorization value is applied to the outgoing request.
                    NameValueCollection headers = request.Headers;
                    headers["Authorization"] = header;
                    request.Headers = headers;
                    IsTokenSet = true;
                }
                catch(Exception ex)
                {
                    // Errors are only logged; the request still continues without the header.
                    LogHelper.Error(ex);
                }
                finally
                {
                    request.Dispose();
                }          
                return CefReturnValue.Continue;
            }

            public bool OnProtocolExecution(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request)
            {
                // Returning true lets the request's protocol be handed to the operating system
                // when CEF cannot handle it itself.
                return true;
            }

            public void OnResourceLoadComplete(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame,
                IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength)
            {
            }

            public void OnResourceRedirect(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame,
                IRequest request, IResponse response, ref string newUrl)
            {
            }

            public bool OnResourceResponse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame,
                IRequest request, IResponse response)
            {
                // False lets the response proceed as received, with no restart or redirect of the
                // request.
                return false;
            }

            public void Dispose()
            {
            }
        }
    }
}
