/*
 * Sets up Google read-only access for spreadsheet sources. On load it opens the Google OAuth
 * consent page with Drive and Sheets read-only scopes. The user then pastes the resulting token
 * into TokenTextBox. Authorize tests that token through GoogleHelper, stores it in CloudSession on
 * success and closes with DialogResult true, reporting success, failure or exceptions in message
 * boxes.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Common.Helpers;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Views
{
    /// <summary>
    /// Interaction logic for GoogleOAuthDialog.xaml
    /// </summary>
    public partial class GoogleOAuthDialog
    {
        public GoogleOAuthDialog()
        {
            InitializeComponent();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private async void OnAuthorizeButtonClickAsync(object sender, RoutedEventArgs e)
        {
            await AuthorizeAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// An empty token counts as a failed connection without calling GoogleHelper; any exception
        /// from the test or from storing the token is shown as an error.
        /// </summary>
        private async Task AuthorizeAsync()
        {
            try
            {
                var googleHelper = new GoogleHelper();
                var result = TokenTextBox.Text.IsNotNullOrEmpty();

                if (result)
                {
                    result = await googleHelper.TestConnectionAsync(TokenTextBox.Text).ConfigureAwait(true);
                }

                if (result)
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("General_ConnectionWorking"));

                    // The token is stored for GoogleSpreadsheet sources only after the connection
                    // test has passed.
                    CloudSession.Instance.SetToken(FileSourceType.GoogleSpreadsheet, TokenTextBox.Text);
                    DialogResult = true;
                }
                else
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("General_ConnectionFailed"));
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The scopes are joined with single spaces and the trailing space trimmed, since
                // OAuth takes scope as one space-separated value.
                var scopes = new[] { "https://www.googleapis.com/auth/drive.readonly",
                    "https://www.googleapis.com/auth/spreadsheets.readonly" }
                    ;

                string scope = string.Empty;
                foreach (var s in scopes)
                {
                    scope += $"{s} ";
                }

                scope = scope.Trim();

                // Requests an authorization code with offline access and forced consent, so Google
                // can issue a refresh token along with the grant.
                var url = $"https://accounts.google.com/o/oauth2/v2/auth" +
                          $"?scope={scope}" +
                          $"&redirect_uri=https://auth.example/GoogleAuth" +
                          $"&response_type=code" +
                          $"&client_id=YOUR_GOOGLE_CLIENT_ID" +
                          $"&access_type=offline" +
                          $"&prompt=consent";

                // Any failure to build or open the URL is reported as an error rather than closing
                // the dialog.
                ProcessHelper.OpenPath(url);
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }
    }
}
