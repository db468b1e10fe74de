/*
 * Shows a Google Drive document, spreadsheet or presentation in a Chromium browser taken from the
 * control template, and reloads it on a DispatcherTimer. RefreshView reads mimeType from the JSON
 * in FileDetails. For a document it shows HTML fetched with RefreshToken as a data URI. For the
 * other two it navigates to the file's embed link, with a handler that adds a Bearer header for
 * that link's host. InitializeTemplate sets the browser field before RefreshView first runs, and
 * OnUnloaded stops the timer.
 */
using CefSharp;
using CefSharp.Handler;
using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.Controls;
using Obdenix.Runtime.Controls;
using System;
using System.Collections.Specialized;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Obdenix.Runtime.Controls
{
    public class ObdenixGoogleDocs : BrowserBasedObdenixControl<ObdenixChromiumWebBrowser>
    {

        public string FileDetails
        {
            get => (string)GetValue(FileDetailsProperty);
            // One leading slash is stripped here and RefreshView trims any others, so "//{...}"
            // ends up as "{...}".
            set => SetValue(FileDetailsProperty, value.StartsWith("/") ? value.Substring(1) : value);
        }

        public string RefreshToken
        {
            get => (string)GetValue(RefreshTokenProperty);
            set => SetValue(RefreshTokenProperty, value);
        }


        public string DocumentName
        {
            get => (string)GetValue(DocumentNameProperty);
            set => SetValue(DocumentNameProperty, value);
        }

        /// <summary>
        /// Used as whole seconds between reloads; the default 10 gives a ten-second timer, and zero
        /// or less creates no timer.
        /// </summary>
        public double RefreshTime
        {
            get => (double)GetValue(RefreshTimeProperty);
            set => SetValue(RefreshTimeProperty, value);
        }

        private ObdenixChromiumWebBrowser _webview;
        private DispatcherTimer _timer = null;

        public static readonly DependencyProperty FileDetailsProperty
            = DependencyProperty.Register("FileDetails", typeof(string), typeof(ObdenixGoogleDocs), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty RefreshTokenProperty
            = DependencyProperty.Register("RefreshToken", typeof(string), typeof(ObdenixGoogleDocs), new PropertyMetadata(string.Empty));


        public static readonly DependencyProperty DocumentNameProperty
            = DependencyProperty.Register("DocumentName", typeof(string), typeof(ObdenixGoogleDocs), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty RefreshTimeProperty
            = DependencyProperty.Register("RefreshTime", typeof(double), typeof(ObdenixGoogleDocs), new PropertyMetadata(10.0));


        public ObdenixGoogleDocs()
        {
            DefaultStyleKey = typeof(ObdenixGoogleDocs);
        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            _webview = GetTemplateChild("CentralWebView") as ObdenixChromiumWebBrowser;
            // Loads once right away so content appears without waiting for the first tick.
            RefreshView();

            if(RefreshTime > 0) 
            { 
                _timer = new DispatcherTimer();
                _timer.Tick += OnTimerTick;
                // Convert.ToInt32 rounds halves to the even number, so 2.5 gives 2 seconds and 3.5
                // gives 4; the interval is read only here, so later RefreshTime changes do not
                // alter a running timer.
                _timer.Interval = new TimeSpan(0, 0, Convert.ToInt32(RefreshTime));
                _timer.Start();
            }

            KeyboardNavigation.SetIsTabStop(_webview, false);
        }

        private void OnTimerTick(object sender, object e)
        {
            RefreshView();
        }

        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            base.OnUnloaded(sender, e);

            if (_timer != null)
            {
                _timer.Stop();
                _timer.Tick -= OnTimerTick;
                _timer = null;
            }
        }

        /// <summary>
        /// Callers cannot await this async void method, so every failure, including missing
        /// settings and bad JSON, is caught below and shown in the browser; a MIME type other than
        /// the three handled leaves the current content and handler as they were.
        /// </summary>
        private async void RefreshView()
        {
            try
            {
                // The browser is only ever made visible here, and only while the inherited
                // IsSignaled flag is set.
                if(_webview.Visibility != Visibility.Visible && IsSignaled)
                {
                    _webview.Visibility = Visibility.Visible;
                }

                if (RefreshToken.IsNullOrWhiteSpace() || FileDetails.IsNullOrWhiteSpace())
                {
                    throw new MessageException("No file or no access token set.");
                }

                FileDetails = FileDetails.TrimStart('/');
                dynamic googleDriveFile = JsonConvert.DeserializeObject(FileDetails);
                string mime = googleDriveFile.mimeType;

                GoogleHelper googleHelper = new GoogleHelper();

                if (mime.Equals("application/vnd.google-apps.document"))
                {
                    string html = await googleHelper.GetHtmlFromDoc(RefreshToken, FileDetails, CancellationToken.None);
                    // Clearing the handler stops a Bearer header set by an earlier spreadsheet or
                    // presentation load from being added to later requests.
                    _webview.RequestHandler = null;
                    ChromiumHelper.SetAddressWithDataUriString(_webview, html);
                    return;
                }

                if (mime.Equals("application/vnd.google-apps.spreadsheet"))
                {
                    string liveLink = googleDriveFile.embedLink;
                    string accessToken = await googleHelper.GetAccessTokenFromRefreshToken(RefreshToken, CancellationToken.None);
                    // The query is appended to the link as given, so a link ending in /edit
                    // becomes /edit?widget=false&chrome=false.
                    liveLink += "?widget=false&chrome=false";
                    // Binding the handler to the final link's host limits the header to requests
                    // for that host, not other hosts the page loads from.
                    _webview.RequestHandler = new BearerAuthorizationRequestHandler(accessToken, new Uri(liveLink).Host);
                    _webview.Address = liveLink;
                    return;
                }

                if (mime.Equals("application/vnd.google-apps.presentation"))
                {
                    string liveLink = googleDriveFile.embedLink;

                    string accessToken = await googleHelper.GetAccessTokenFromRefreshToken(RefreshToken, CancellationToken.None);
                    // Every occurrence of "preview" is replaced, so a link ending in /preview
                    // becomes /embed?start=false&loop=false&delayms=3000.
                    liveLink = liveLink.Replace("preview", "embed");
                    liveLink += "?start=false&loop=false&delayms=3000";
                    _webview.RequestHandler = new BearerAuthorizationRequestHandler(accessToken, new Uri(liveLink).Host);
                    _webview.Address = liveLink;
                    return;
                }
            }
            catch (Exception ex)
            {
                // The page body is the exception's full text, type, message and stack trace, and
                // the handler is cleared for the same reason as in the document case.
                string html = "<!DOCTYPE html><html lang = \"en\">";
                html += "<head><meta charset = \"utf-8\"/><title></title></head><body>\r\n\r\n";
                html += ex.ToString();
                html += "\r\n\r\n</body></html>";
                _webview.RequestHandler = null;
                ChromiumHelper.SetAddressWithDataUriString(_webview, html);
            }
        }

        /// <summary>
        /// Without a host, _allowedHost stays null and GetResourceRequestHandler returns null for
        /// every request, so no header is ever added.
        /// </summary>
        private class BearerAuthorizationRequestHandler : RequestHandler
        {
            private readonly BearerAuthorizationResourceRequestHandler _resourceRequestHandler;
            private readonly string _allowedHost;

            public BearerAuthorizationRequestHandler(string accessToken)
            {
                _resourceRequestHandler = new BearerAuthorizationResourceRequestHandler(accessToken);
            }

            public BearerAuthorizationRequestHandler(string accessToken, string allowedHost) : this(accessToken)
            {
                _allowedHost = allowedHost;
            }

            protected override IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser,
                IBrowser browser, IFrame frame, IRequest request, bool iNavigation, bool isDownload,
                string requestInitiator, ref bool disableDefaultHandling)
            {
                Uri uri;
                // The URL must be absolute and the host comparison ignores case; returning null
                // leaves the request to default handling without the header.
                if (_allowedHost != null && Uri.TryCreate(request.Url, UriKind.Absolute, out uri)
                    && string.Equals(uri.Host, _allowedHost, StringComparison.OrdinalIgnoreCase))
                {
                    return _resourceRequestHandler;
                }

                return null;
            }
        }

        /// <summary>
        /// The token is fixed at construction, so RefreshView builds a new handler with a fresh
        /// token on each spreadsheet or presentation load.
        /// </summary>
        private class BearerAuthorizationResourceRequestHandler : ResourceRequestHandler
        {
            private readonly string _accessToken;

            public BearerAuthorizationResourceRequestHandler(string accessToken)
            {
                _accessToken = accessToken;
            }

            protected override CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser,
                IFrame frame, IRequest request, IRequestCallback callback)
            {
                try
                {
                    string authHeaderValue = "Bearer " + _accessToken;

                    // The edited collection is assigned back through the Headers setter; the
                    // indexer replaces any existing Authorization value rather than adding a
                    // second.
                    NameValueCollection collection = request.Headers;
                    collection["Authorization"] = authHeaderValue;
                    request.Headers = collection;
                }
                catch (Exception ex)
                {
                    // A failure only means the request goes out without the header; it is logged
                    // and loading continues.
                    Log.Error(ex);
                }

                return CefReturnValue.Continue;
            }
        }
    }
}
