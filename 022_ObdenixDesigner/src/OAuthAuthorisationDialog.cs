/*
 * Runs a Dropbox sign-in in an embedded Chromium browser and stores the returned access token in
 * CloudSession. Loading the window first checks that CefSharp is ready. It then creates the
 * browser on a blank page and subscribes two handlers. Once the browser is initialised, Authorize
 * loads the authorisation page, and each finished frame load is scanned for an access token. A
 * found token closes the dialog with true, a parsing failure closes it with false, and closing the
 * window disposes the browser.
 */
using CefSharp;
using CefSharp.Wpf;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Common.Exceptions;
using System;
using System.ComponentModel;
using System.Windows;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for OAuthAuthorisationDialog.xaml
    /// </summary>
    public partial class OAuthAuthorisationDialog
    {
        /// <summary>
        /// Created in OnLoaded rather than the constructor, so it stays null if CefSharp is not
        /// ready or the window closes before loading.
        /// </summary>
        public ChromiumWebBrowser WebBrowser;

        private AuthorisationDialogType _dialogType;

        internal OAuthAuthorisationDialog(AuthorisationDialogType dialogType)
        {
            this.TryRun(() =>
            {
                _dialogType = dialogType;

                InitializeComponent();
            });
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!CefSharpHelper.IsInitialized)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_TheBrowserRequiredForThisProcessCouldNotBeStarted_"));
                // Without a browser there is nothing to show, so the dialog closes immediately
                // with false.
                DialogResult = false;
                return;
            }
            
            WebBrowser = new ChromiumWebBrowser("about:blank");
            MainGrid.Children.Add(WebBrowser);
            WebBrowser.Focus();
            // Navigation waits for the initialised event, so Authorize runs only once the browser
            // reports it is ready.
            WebBrowser.FrameLoadEnd += MainWebBrowserNavigated;
            WebBrowser.IsBrowserInitializedChanged += OnBrowserInitializedChanged;
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            if (WebBrowser != null)
            {
                WebBrowser.Dispose();
            }
        }

        private void OnBrowserInitializedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (WebBrowser.IsInitialized && (bool)e.NewValue)
            {
                Authorize();
            }
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                DialogResult = false;
            });
        }

        /// <summary>
        /// FrameLoadEnd can be raised off the WPF UI thread, so DialogResult is set through
        /// TryRunWithDispatcher. Frames without a token are ignored and the dialog stays open.
        /// </summary>
        private void MainWebBrowserNavigated(object sender, FrameLoadEndEventArgs e)
        {
            try
            {
                var url = e.Frame.Url;

                if (_dialogType == AuthorisationDialogType.Dropbox && url.Contains("access_token="))
                {
                    // For "...#access_token=abc&token_type=bearer" the first split gives
                    // "abc&token_type=bearer" and the second keeps "abc".
                    var workingText = url.Split(new[] { "access_token=" }, StringSplitOptions.None)[1];
                    CloudSession.Instance.DropboxToken = workingText.Split(new[] { "&" }, StringSplitOptions.None)[0];

                    this.TryRunWithDispatcher(() =>
                    {
                        DialogResult = true;
                    });
                }
            }
            catch (Exception)
            {
                this.TryRunWithDispatcher(() =>
                {
                    DialogResult = false;
                });
            }
        }

        private void Authorize()
        {
            var url = string.Empty;

            if (_dialogType == AuthorisationDialogType.Dropbox)
            {
                url = "https://www.dropbox.com/oauth2/authorize" +
                      "?client_id=YOUR_DROPBOX_CLIENT_ID" +
                      "&response_type=token" +
                      "&redirect_uri=https://login.live.com/oauth20_desktop.srf";
            }
            else
            {
                // Only the Dropbox type has an authorisation URL; any other type raises
                // MessageException before anything is loaded.
                throw new MessageException(ResourcesHelper.GetValue("OAutAuthorisationDialog_InternalError_UnknownDialogType"));
            }

            WebBrowser.Load(url);
        }
    }
}
