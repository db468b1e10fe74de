/*
 * Lets the user authorize against Google Drive and pick a Google document, spreadsheet or
 * presentation for a GoogleDocsInfo model. OnLoaded copies the model's refresh token, refresh
 * time, metadata JSON and document name into fields and controls, then calls Authorize. Authorize
 * tests the stored token, falls back to the token in CloudSession, and stores the winning token
 * back into the session. The OAuth and file-picker buttons change _authToken, _fileDetails and
 * DocumentName. UpdateModel, called by the base OK handler, validates these values and writes them
 * back to the model.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Views
{
    // ReSharper disable once HollowTypeName
    internal partial class GoogleDocsModelDialog : ModelDialog<GoogleDocsInfo>, INotifyPropertyChanged
    {
        /// <summary>
        /// Refresh token used for every Drive call; loaded from Model.RefreshToken and possibly
        /// replaced by the session token in Authorize or after the OAuth dialog.
        /// </summary>
        private string _authToken;        
        /// <summary>
        /// Raw metadata JSON of the chosen file; while it is blank UpdateModel refuses to close the
        /// dialog.
        /// </summary>
        private string _fileDetails = string.Empty;
        private readonly GoogleHelper _helper = new GoogleHelper();

        private bool _isAuthorized;
        /// <summary>
        /// Like IsDocumentSelected, raises PropertyChanged only when the value actually changes, so
        /// bindings are not notified on repeated assignments.
        /// </summary>
        public bool IsAuthorized
        {
            get => _isAuthorized;
            set
            {
                if (_isAuthorized != value)
                {
                    _isAuthorized = value;
                    OnPropertyChanged(nameof(IsAuthorized));
                }
            }
        }

        private bool _isDocumentSelected;
        public bool IsDocumentSelected
        {
            get => _isDocumentSelected;
            set
            {
                if (_isDocumentSelected != value)
                {
                    _isDocumentSelected = value;
                    OnPropertyChanged(nameof(IsDocumentSelected));
                }
            }
        }

        private string _documentName;
        public string DocumentName
        {
            get => _documentName;
            set
            {
                if (_documentName != value)
                {
                    _documentName = value;
                    OnPropertyChanged(nameof(DocumentName));
                    // A non-empty name while authorized marks a document as selected; setting the
                    // name to empty does not clear IsDocumentSelected here.
                    if (IsAuthorized && !string.IsNullOrEmpty(DocumentName))
                    {
                        IsDocumentSelected = true;
                    }
                }
            }
        }
        public GoogleDocsModelDialog(GoogleDocsInfo model) : base(model)
        {
            InitializeComponent();
        }

        public GoogleDocsModelDialog() : base(new GoogleDocsInfo())
        {
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _authToken = Model.RefreshToken;
            RefreshTimeTextBox.Text = Model.RefreshTime.ToString();
            _fileDetails = Model.FileDetails;
            DocumentName = Model.DocumentName;
            // Only the mimeType field of the stored metadata is read, to show the file type again
            // on reopening.
            if (!_fileDetails.IsNullOrWhiteSpace())
            {
                dynamic googleDoc = JsonConvert.DeserializeObject(_fileDetails);

                FileTypeTextBox.Text = googleDoc.mimeType;
            }

            // Authorize is async void and not awaited, so loading finishes before the connection
            // test completes and the state text is updated later.
            Authorize();
        }

        protected override bool UpdateModel()
        {
            // The file check runs before the refresh-time check, so a dialog with neither shows
            // only the file error.
            if (_fileDetails.IsNullOrWhiteSpace())
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("GoogleDocsModelDialog_ChooseAValidFile"));
                return false;
            }

            // The text must parse as a plain integer: "30" passes, while "30s" or an empty box
            // fails and keeps the dialog open.
            if (!int.TryParse(RefreshTimeTextBox.Text, out var refreshTime))
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_InvalidRefreshTime"));
                return false;
            }

            // The model is written only after both checks pass, so a failed validation leaves it
            // unchanged.
            Model.FileDetails = _fileDetails;
            Model.RefreshTime = refreshTime;
            Model.RefreshToken = _authToken;
            Model.IsAuthorized = IsAuthorized;
            Model.DocumentName = DocumentName;

            return true;
        }

        private async void GetDocumentButtonClick(object sender, RoutedEventArgs e)
        {
            await this.TryRunAsync(async () =>
            {
                var dialog = new SelectFileDialog(_authToken, FileSourceType.GoogleDrive, -1)
                {
                    Owner = this
                };

                if (dialog.ShowDialog() == true)
                {
                    // A fresh access token is obtained from the refresh token on each pick, then
                    // used to fetch the picked file's metadata by its id.
                    var accessToken = await _helper.GetAccessTokenFromRefreshToken(_authToken, CancellationToken.None);
                    var fileDetails = await _helper.GetMetadataJsonFromFileId(accessToken, dialog.FileIdentifier);
                    dynamic googleDoc = JsonConvert.DeserializeObject(fileDetails);
                    string fileType = googleDoc.mimeType;
                    // Only the three listed Google MIME types are accepted; any other type shows
                    // an error and keeps the previous selection and file details.
                    if (!fileType.Equals("application/vnd.google-apps.document") &&
                        !fileType.Equals("application/vnd.google-apps.spreadsheet") &&
                        !fileType.Equals("application/vnd.google-apps.presentation"))
                    {
                        MessageBoxHelper.ShowError(this,
                            ResourcesHelper.GetValue("GoogleDocsModelDialog_UnableToHandleMimeType_0_MustBeADocument_SpreadsheetOrPresen",fileType));
                        return;
                    }

                    _fileDetails = fileDetails;
                    FileTypeTextBox.Text = fileType;
                    // Assigned last, after _fileDetails and the type box, so the setter's
                    // IsDocumentSelected update follows a complete selection.
                    DocumentName = dialog.DisplayName;
                }
            });
        }

        private async void GetAuthorisationCodeButtonClick(object sender, RoutedEventArgs e)
        {
            await this.TryRunAsync(async () =>
            {
                var googleOAuthDialog = new GoogleOAuthDialog() { Owner = this };
                // The dialog's result is ignored; whenever the session holds a non-empty token
                // afterwards, it replaces _authToken before re-authorizing.
                googleOAuthDialog.ShowDialog();
                if (!string.IsNullOrEmpty(CloudSession.Instance.GoogleDriveToken))
                {
                    _authToken = CloudSession.Instance.GoogleDriveToken;
                }

                Authorize();
            });
        }

        private async void Authorize()
        {
            // Order of preference: the dialog's own token, then the session token. If the own
            // token fails its test and differs from the session token, the session token is tested
            // and adopted when it passes.
            if (!string.IsNullOrEmpty(_authToken) || !string.IsNullOrEmpty(CloudSession.Instance.GoogleDriveToken))
            {
                _authToken = !string.IsNullOrEmpty(_authToken) ? _authToken : CloudSession.Instance.GoogleDriveToken;
                IsAuthorized = await _helper.TestConnectionAsync(_authToken, CancellationToken.None);
                if (!IsAuthorized && _authToken != CloudSession.Instance.GoogleDriveToken)
                {
                    IsAuthorized = await _helper.TestConnectionAsync(CloudSession.Instance.GoogleDriveToken, CancellationToken.None);
                    if (IsAuthorized)
                    {
                        _authToken = CloudSession.Instance.GoogleDriveToken;
                    }
                }

                // The token is pushed to the session even when both tests failed, so the session
                // ends up holding whichever token was last chosen.
                CloudSession.Instance.SetToken(FileSourceType.GoogleDrive, _authToken);
                if (!string.IsNullOrEmpty(DocumentName))
                {
                    IsDocumentSelected = true;
                }
            }
            else
            {
                // With no token anywhere, both flags are cleared so the document cannot count as
                // selected.
                IsDocumentSelected = false;
                IsAuthorized = false;
            }

            AuthorisationStateTextBox.Text = IsAuthorized ? ResourcesHelper.GetValue("GoogleDocsModelDialog_Authorized") : ResourcesHelper.GetValue("_General_NotAuthorized"); 
        }
    }
}
