/*
 * Drives a generic OAuth sign-in in an embedded Chromium browser. It starts from a
 * WebAuthOAuthInfo that carries the server details and ends with a new one in OAuthToken. After
 * the window loads and the browser reports it is initialised, OAuthHelper.GetRequestTokenAsync is
 * given the browser and its result replaces OAuthToken. Each finished frame load is then checked
 * against the callback address. A code, an oauth_verifier or an access token found there becomes
 * the new OAuthToken and closes the dialog with true. Errors from the request step are shown and
 * close the dialog with false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CefSharp;
using CefSharp.Wpf;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for OAuthGenericAuthorisationDialog.xaml
    /// </summary>
    public partial class OAuthGenericAuthorisationDialog
    {
        private ChromiumWebBrowser _webBrowser;

        /// <summary>
        /// Replaced at each stage, so its meaning depends on when it is read: first the caller's
        /// input, then the request-token result, then the callback result.
        /// </summary>
        internal WebAuthOAuthInfo OAuthToken { get; set; }

        internal OAuthGenericAuthorisationDialog(WebAuthOAuthInfo oauthToken)
        {
            this.TryRun(() =>
            {
                InitializeComponent();

                OAuthToken = oauthToken;
            });
        }

        private void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_webBrowser != null)
            {
                _webBrowser.Dispose();
                // Nulling the field makes a second closing call skip the dispose.
                _webBrowser = null;
            }
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                DialogResult = false;
            });
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!CefSharpHelper.IsInitialized)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_TheBrowserRequiredForThisProcessCouldNotBeStarted_"));
                DialogResult = false;
                return;
            }

            _webBrowser = new ChromiumWebBrowser("about:blank");
            Grid.Children.Add(_webBrowser);
            _webBrowser.Focus();
            _webBrowser.FrameLoadEnd += MainWebBrowserNavigated;
            _webBrowser.IsBrowserInitializedChanged += OnBrowserInitializedChanged;
        }

        private async void MainWebBrowserNavigated(object sender, FrameLoadEndEventArgs e)
        {
            var url = e.Frame.Url;

            bool validateURL = url.Contains("https://www.dashboards.example/oauth2-callback/") || url.Contains("https://www.dashboards.example/oauth2-callback/".Remove(8, 4)); // Remove the "www" for the broken url

            if (validateURL)
            {
                // For "...oauth2-callback/?code=xyz&state=1" the pieces are "...?code=xyz" and
                // "state=1". The first piece matches, and splitting it on '=' keeps "xyz", the
                // text between its first and second '='.
                string[] urlParameters = url.Split('&');

                foreach(string param in urlParameters)
                {
                    if (param.Contains("code="))
                    {
                        // oAuth 2
                        string authorizationCode = param.Split('=')[1];

                        OAuthToken = new WebAuthOAuthInfo()
                        {
                            RefreshToken = authorizationCode,
                            TokenType = "InitAuthorisation"
                        };

                        this.TryRunWithDispatcher(() =>
                        {
                            DialogResult = true;
                        });
                    }
                    else if (param.Contains("oauth_verifier="))
                    {
                        // oAuth 1

                        // This is the complete string because the server send 2 unnamed parameters without "key=value" pattern.
                        string authorizationCode = url.Split('?')[1];

                        // TokenSecret is carried over from the current OAuthToken, which is the
                        // request-token result once that step has finished, so it travels with the
                        // verifier.
                        OAuthToken = new WebAuthOAuthInfo()
                        {
                            RefreshToken = authorizationCode,
                            TokenType = "OAuth1 Request",
                            TokenSecret = OAuthToken.TokenSecret
                        };

                        this.TryRunWithDispatcher(() =>
                        {
                            DialogResult = true;
                        });
                    }
                    else if (param.Contains("access_token="))
                    {
                        // Implicit flow
                        string accessToken = param.Split('=')[1];

                        // The implicit flow yields a usable access token directly, so it goes into
                        // AccessToken rather than RefreshToken.
                        OAuthToken = new WebAuthOAuthInfo()
                        {
                            AccessToken = accessToken,
                            TokenType = "Bearer"
                        };

                        this.TryRunWithDispatcher(() =>
                        {
                            DialogResult = true;
                        });
                    }
                }
            }
        }

        private async void OnBrowserInitializedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_webBrowser.IsInitialized && (bool)e.NewValue)
            {
                try
                {
                    // ConfigureAwait(true) resumes on the UI thread, where OAuthToken is replaced
                    // and, on failure, the message box and DialogResult are used.
                    var tokenInfo = await OAuthHelper.GetRequestTokenAsync(_webBrowser, OAuthToken.ServerInformation).ConfigureAwait(true);

                    OAuthToken = tokenInfo;
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.ShowError(this, ex.Message);
                    DialogResult = false;
                }
            }
        }
    }
}
