/*
 * Runs a Microsoft sign-in inside an embedded Chromium browser and turns the returned
 * authorization code into a token. On load it checks that CEF is initialized, clears the sign-in
 * host's cookies and creates the browser. Once the browser reports it is initialized, Authorize
 * loads the authorize request, whose scope comes from the data source types. Every frame load is
 * checked for a code; when one is found it is exchanged, AuthToken is set and the dialog closes
 * with true, while any failure closes it with false.
 */
using System;
using System.Windows;
using CefSharp.Wpf;
using Obdenix.Common;
using System.Collections.Generic;
using Obdenix.Localization;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
	/// <summary>
	///   Interaction logic for MicrosoftGraphAuthorisationDialog.xaml
	/// </summary>
	public partial class MicrosoftGraphAuthorisationDialog
	{
		#region private member variables
		/// <summary>
		/// Created in OnLoaded instead of in XAML, so it is null until then; hence the null check
		/// in WindowClosing.
		/// </summary>
		public ChromiumWebBrowser WebBrowser;
		/// <summary>
		/// Determines the scope string used in both the authorize request and the token exchange.
		/// </summary>
		private List<MicrosoftGraphDatasourceType> _microsoftGraphDatasourceTypeList;


		#endregion

		#region public properties && private auto properties
		/// <summary>
		/// Returning token 
		/// </summary>
		public string AuthToken {get; private set;}
		#endregion

		#region constructors
		/// <summary>
		/// Creates the dialog for the given data source types
		/// </summary>
		/// <param name="microsoftGraphDatasourceType"></param>
		internal MicrosoftGraphAuthorisationDialog(List<MicrosoftGraphDatasourceType> microsoftGraphDatasourceType)
		{
			this.TryRun(() => {
			_microsoftGraphDatasourceTypeList = microsoftGraphDatasourceType;
			InitializeComponent();
			});
		}

		#endregion

		#region window event handler
		private async void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Without CEF no browser can be created, so the dialog reports an error and closes
			// with false.
			if ( ! CefSharpHelper.IsInitialized) {
				MessageBoxHelper.ShowError(this,
					ResourcesHelper.GetValue(
						"_General_TheBrowserRequiredForThisProcessCouldNotBeStarted_"));
				DialogResult = false;
				return;
			}

			// Clearing these cookies first keeps an earlier sign-in session from being reused.
			await CefSharp.AsyncExtensions.DeleteCookiesAsync(CefSharp.Cef.GetGlobalCookieManager(null),
				"login.microsoftonline.com").ConfigureAwait(true);
			WebBrowser = new ChromiumWebBrowser("about:blank");
			MainGrid.Children.Add(WebBrowser);
			WebBrowser.Focus();
			// Authorization waits for IsBrowserInitializedChanged rather than starting here.
			WebBrowser.FrameLoadEnd += MainWebBrowserNavigated;
			WebBrowser.IsBrowserInitializedChanged += OnBrowserInitializedChanged;
		}

		private void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			WebBrowser?.Dispose();
		}

		private void OnBrowserInitializedChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Acts only on the change to an initialized state.
			if (WebBrowser.IsInitialized && (bool)e.NewValue) { 
				Authorize();
			}
		}

		private void OnCancelButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRunWithDispatcher(() => { DialogResult = false; });
		}
		#endregion
		private void MainWebBrowserNavigated(object sender, CefSharp.FrameLoadEndEventArgs e)
		{
			try {
				var url = e.Frame.Url;

				var microsoftGraphHelper = new MicrosoftGraphHelper();
				
				
				if (url.Contains("code=")) {
					// Example: a URL ending in "?code=abc&state=x" splits to "abc&state=x" and
					// then to "abc".
					var code = url.Split(new[] { "code=" },StringSplitOptions.None)[1];
					code = code.Split(new[] { "&" },StringSplitOptions.None)[0];
					string MicrosoftGraphScope = MicrosoftGraphHelper.GetScopeFromMicrosoftGraphDatasourceTypeList(_microsoftGraphDatasourceTypeList);
					// Waits synchronously for the exchange, using the same scope as the authorize
					// request.
					AuthToken = microsoftGraphHelper.GetRefreshToken(code, MicrosoftGraphScope,default).Result;
					// CefSharp raises FrameLoadEnd off the WPF UI thread, so the dialog result is
					// set through the dispatcher.
					this.TryRunWithDispatcher(() =>
					{
						DialogResult = true;
					});
				}
			}
			catch (Exception) {
				// Any failure while parsing or exchanging the code closes the dialog with false.
				this.TryRunWithDispatcher(() => { DialogResult = false; });
				
			}
		}
		/// <summary>
		/// Navigates to the authorization URL.
		/// </summary>
		private void Authorize()
		{
			var redirect_url = "https://login.microsoftonline.com/common/oauth2/nativeclient";
			var authorize_endpoint = "https://login.microsoftonline.com/common/oauth2/v2.0";
			var client_id = "YOUR_CLIENT_ID";
			string MicrosoftGraphScope = MicrosoftGraphHelper.GetScopeFromMicrosoftGraphDatasourceTypeList(_microsoftGraphDatasourceTypeList);
			// Requests an authorization code; the redirect brings the browser to a URL carrying
			// the code, which MainWebBrowserNavigated picks up.
			var url = $"{authorize_endpoint}/authorize?client_id={client_id}&scope={MicrosoftGraphScope}&response_type=code&redirect_uri={redirect_url}";
			WebBrowser.Load(url);
		}
	}
}
