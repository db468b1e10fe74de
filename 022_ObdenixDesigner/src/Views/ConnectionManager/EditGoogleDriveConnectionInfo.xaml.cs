/*
 * Shows whether a Drive connection already holds an access token by setting the authorisation
 * button's text. The constructor keeps the connection only when it is a GoogleDriveConnectionInfo,
 * and the Loaded handler throws a dialog exception otherwise.
 */
using System.Diagnostics.CodeAnalysis;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;


namespace Obdenix.Designer.Views.ConnectionManager
{
    /// <summary>
    /// Interaction logic for EditGoogleDriveConnectionInfo.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class EditGoogleDriveConnectionInfo
    {
        private readonly GoogleDriveConnectionInfo _innerConnection;
        public EditGoogleDriveConnectionInfo(ConnectionInfo credentialSet)
        {
            InitializeComponent();
            _innerConnection = credentialSet as GoogleDriveConnectionInfo;
        }

        private readonly string _authorizedText = ResourcesHelper.GetValue(@"_General_IsAuthorized");
        private readonly string _notAuthorizedText = ResourcesHelper.GetValue(@"_General_Authorize");

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs args)
        {
            if (_innerConnection == null)
                throw new DataTypeNotMatchingDialogException(@"No Google Drive credentials data found.");
            
            // `?.` gives null when Token is null, and `!= false` treats that null like true, so
            // both a missing token and an empty access token show the authorise text.
            AuthorisationButton.Content = _innerConnection.Token?.AccessToken.IsNullOrEmpty() != false ? _notAuthorizedText : _authorizedText;
        }
    }
}
