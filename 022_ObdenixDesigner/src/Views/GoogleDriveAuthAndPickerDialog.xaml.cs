/*
 * Runs a modal dialog that gets a Google token and hosts a web-based Drive picker in a WebView2
 * control, then records what the user picked. On load, the window keeps the connection's existing
 * token if GoogleHelper accepts it; otherwise it authenticates again, then lets GoogleHelper set
 * up the picker page with that token. When navigation succeeds and the WebView's Tag holds a
 * string, the optional MIME filter and parent folder are sent to the page by script, followed by
 * the token. The page replies with a JSON message, and its status decides whether the file fields
 * are filled or IsCancel is set before the dialog closes.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Http;
using Google.Apis.Util.Store;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Properties;
using System;
using System.Windows;

namespace Obdenix.Designer.Views
{
    /// <summary>
    /// Interaktionslogik für GoogleDriveAuthAndPickerDialog.xaml
    /// </summary>
    public partial class GoogleDriveAuthAndPickerDialog : ObdenixWindow
    {
        private UserCredential _credential;
        /// <summary>
        /// Writes to its Token in OnWindowLoaded land on the instance passed to the constructor, so
        /// the caller's connection ends up holding the renewed token.
        /// </summary>
        private GoogleDriveConnectionInfo _connectionInfo;

        /// <summary>
        /// Set only when the picker reports status "cancel". The dialog still closes with
        /// DialogResult true, so callers must check this flag instead of the result.
        /// </summary>
        public bool IsCancel = false;

        /// <summary>
        /// The setter casts, so assigning a ConnectionInfo that is not a GoogleDriveConnectionInfo
        /// throws InvalidCastException.
        /// </summary>
        public ConnectionInfo InnerConnection
        {
            get => _connectionInfo;
            set => _connectionInfo = (GoogleDriveConnectionInfo)value;
        }

        /// <summary>
        /// Filled only for spreadsheets and image/ types. For other successful picks it keeps its
        /// previous value while MimeType is still updated.
        /// </summary>
        public string FileIdentifier { get; set; }

        public string DisplayName { get; set; }

        public string MimeType { get; set; }

        /// <summary>
        /// Sent to the page through setMimeTypeFilter. The value "spreadsheet" also makes the
        /// message handler reject any pick that is not a Google spreadsheet.
        /// </summary>
        public string MimeTypeFilter { get; set; }

        /// <summary>
        /// Reaches the page only if it is set before navigation completes, because only the
        /// NavigationCompleted handler sends it.
        /// </summary>
        public string ParentFolderId { get; set; }

        public GoogleDriveAuthAndPickerDialog()
        {
            InitializeComponent();
            InitializeWebView();

            _connectionInfo = new GoogleDriveConnectionInfo();
        }

        public GoogleDriveAuthAndPickerDialog(GoogleDriveConnectionInfo googleDriveConnectionInfo)
        {
            InitializeComponent();
            InitializeWebView();

            _connectionInfo = googleDriveConnectionInfo;
        }

        public GoogleDriveAuthAndPickerDialog(GoogleDriveConnectionInfo googleDriveConnectionInfo, string mimeTypeFilter)
        {
            InitializeComponent();
            InitializeWebView();

            _connectionInfo = googleDriveConnectionInfo;
            MimeTypeFilter = mimeTypeFilter;
        }

        /// <summary>
        /// Only subscribes the handlers. Each constructor calls it right after InitializeComponent,
        /// because webView exists only from that point.
        /// </summary>
        private void InitializeWebView()
        {
            webView.NavigationCompleted += WebView_NavigationCompleted;
            webView.WebMessageReceived += WebView_WebMessageReceived;
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// With no token it authenticates. With a token it asks GoogleHelper to validate it and, if
        /// that throws for any reason, authenticates again. The picker page is set up only after
        /// one of these paths has produced a token.
        /// </summary>
        private async void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            if (_connectionInfo.Token == null)
            {
                _connectionInfo.Token = await GoogleHelper.AuthenticateAndGetTokenAsync();
            }
            else
            {
                try
                {
                    await GoogleHelper.EnsureValidTokenAsync(_connectionInfo.Token);
                }
                catch
                {
                    _connectionInfo.Token = await GoogleHelper.AuthenticateAndGetTokenAsync();
                }
            }

            await GoogleHelper.InitializeWebPickerViewAsync(webView, _connectionInfo.Token);
        }

        /// <summary>
        /// Failed navigations and a non-string Tag do nothing. The filter and folder calls are
        /// awaited before setToken, so the page already has both when it receives the token.
        /// </summary>
        private async void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                // Token bereitstellen
                if (webView.Tag is string token)
                {
                    if (!string.IsNullOrEmpty(MimeTypeFilter))
                    {
                        // JsonConvert.ToString turns the value into a quoted, escaped JavaScript
                        // string literal, e.g. spreadsheet becomes "spreadsheet", so quotes inside
                        // the value stay part of the argument.
                        await webView.ExecuteScriptAsync($"setMimeTypeFilter({JsonConvert.ToString(MimeTypeFilter)});");
                    }

                    if (!string.IsNullOrEmpty(ParentFolderId))
                    {
                        await webView.ExecuteScriptAsync($"setParentFolder({JsonConvert.ToString(ParentFolderId)});");
                    }

                    await webView.ExecuteScriptAsync($"setToken({JsonConvert.ToString(token)});");
                }
            }
        }

        /// <summary>
        /// Expects a JSON string with status, mimeType, fileId and name. Deserialization errors
        /// fall into the catch, which shows a message and leaves the dialog open.
        /// </summary>
        private async void WebView_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            var message = e.TryGetWebMessageAsString();

            try
            {
                var response = System.Text.Json.JsonSerializer.Deserialize<PickerResponse>(message);
                // A JSON null or an unknown status skips both branches and closes the dialog with
                // neither the file fields nor IsCancel set.
                if (response?.status == "success")
                {
                    if (MimeTypeFilter == "spreadsheet" && response.mimeType != "application/vnd.google-apps.spreadsheet")
                    {
                        MessageBox.Show(ResourcesHelper.GetValue("GoogleDriveAuthAndPickerDialog_PleaseSelectGoogleSpreadsheet"));
                        // Returning here keeps the dialog open so the user can pick again.
                        return;
                    }


                    MimeType = response.mimeType;
                    // A null mimeType throws at StartsWith and ends in the error box. Any other
                    // type leaves FileIdentifier and DisplayName untouched.
                    if (response.mimeType == "application/vnd.google-apps.spreadsheet")
                    {
                        FileIdentifier = response.fileId;
                        DisplayName = response.name;
                    }

                    else if (response.mimeType.StartsWith("image/"))
                    {
                        FileIdentifier = response.fileId;
                        DisplayName = response.name;
                    }
                }
                else if (response?.status == "cancel")
                {
                    IsCancel = true;
                }

                // Reached for a successful pick, for cancel and for any other status. Callers tell
                // these apart through IsCancel and FileIdentifier.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ResourcesHelper.GetValue("GoogleDriveAuthAndPickerDialog_CommunicationError_0_", ex.Message));
            }
        }
    }
}
