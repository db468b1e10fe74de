/*
 * Runs a modal WPF dialog that edits the OAuth server settings of a WebAuthOAuthInfo in place and
 * then requests a token for it. The preset combo lists a Custom entry at index 0 followed by the
 * preset names. Switching entries saves the form into the slot of the entry being left
 * (_currentCustomInputs for Custom, the _currentPresets entry otherwise) and reloads the form from
 * the slot of the entry chosen. Typing in a URI box or picking a grant type by hand copies the
 * form into the Custom slot and switches back to Custom, while _isPresetChanged marks grant-type
 * changes made by code so they are not mistaken for user edits. The change handlers are attached
 * only in OnLoaded, and the request button copies the form into OAuthToken.ServerInformation, then
 * branches on the grant type to fetch the token, closing with a true result on success.
 */
namespace Obdenix.Designer {

    using System;
    using System.Collections.Generic;

    using Obdenix.Common;

    using static Obdenix.Designer.DataModels.OAuthServerInformation;

    public partial class EditOAuthServerDialog {

        /// <summary>
        /// The object being edited; FormToServerInformation writes into its ServerInformation, and
        /// the result of a token request is passed through its Update method. After the
        /// constructor, ServerInformation is not null.
        /// </summary>
        private Designer.DataModels.WebAuthOAuthInfo OAuthToken { get; }

        /// <summary>
        /// Items of PresetComboBox: index 0 is the Custom entry and each later index holds a key of
        /// _currentPresets, so a combo index maps to a preset through this list.
        /// </summary>
        private List<string> _presetList;
        
        /// <summary>
        /// Holds the Custom entry's values while a preset is on screen, so switching back to Custom
        /// restores what was entered there.
        /// </summary>
        private readonly DataModels.OAuthServerInformation _currentCustomInputs;

        /// <summary>
        /// Combo index whose values are currently on the form; the selection handler reads it to
        /// decide where to save the form before it loads the new entry.
        /// </summary>
        private int _previousSelection;
        
        /// <summary>
        /// Set just before code changes the grant type through ServerInformationToForm, so
        /// OnGrantTypeChanged skips the user-edit path that would switch back to Custom;
        /// OnGrantTypeChanged clears it on every run.
        /// </summary>
        private bool _isPresetChanged;

        /// <summary>
        /// Per-preset working state keyed by preset name; user changes to scope, client and
        /// credential fields are kept here while switching between presets.
        /// </summary>
        private readonly Dictionary<string, DataModels.OAuthServerInformation> _currentPresets;
        
        internal EditOAuthServerDialog(Designer.DataModels.WebAuthOAuthInfo oAuthToken) {
            this.InitializeComponent();
            
            // The entries returned here are modified below and in the selection handler, so they
            // act as this dialog's working copy of the presets.
            this._currentPresets = Helpers.OAuthHelper.GetCleanPresets();
            this._currentCustomInputs = new DataModels.OAuthServerInformation();
            
            this.OAuthToken = oAuthToken ?? throw new ArgumentNullException(nameof(oAuthToken));
            if (this.OAuthToken.ServerInformation != null) {

                // When the stored settings name a known preset, the stored scope, client and
                // credential values are laid over that preset so it shows them when selected; each
                // stored field that is null falls back to the value GetPresetFromName gives for
                // the same name.
                if (this.OAuthToken.ServerInformation.Name != null && this._currentPresets.ContainsKey(this.OAuthToken.ServerInformation.Name)) {
                    this._currentPresets[this.OAuthToken.ServerInformation.Name].Scope = this.OAuthToken.ServerInformation.Scope ?? Helpers.OAuthHelper.GetPresetFromName(this.OAuthToken.ServerInformation.Name).Scope;
                    this._currentPresets[this.OAuthToken.ServerInformation.Name].ClientId = this.OAuthToken.ServerInformation.ClientId ?? Helpers.OAuthHelper.GetPresetFromName(this.OAuthToken.ServerInformation.Name).ClientId;
                    this._currentPresets[this.OAuthToken.ServerInformation.Name].ClientSecret = this.OAuthToken.ServerInformation.ClientSecret ?? Helpers.OAuthHelper.GetPresetFromName(this.OAuthToken.ServerInformation.Name).ClientSecret;
                    this._currentPresets[this.OAuthToken.ServerInformation.Name].AccessType = this.OAuthToken.ServerInformation.AccessType ?? Helpers.OAuthHelper.GetPresetFromName(this.OAuthToken.ServerInformation.Name).AccessType;
                    this._currentPresets[this.OAuthToken.ServerInformation.Name].UserName = this.OAuthToken.ServerInformation.UserName ?? Helpers.OAuthHelper.GetPresetFromName(this.OAuthToken.ServerInformation.Name).UserName;
                    this._currentPresets[this.OAuthToken.ServerInformation.Name].Password = this.OAuthToken.ServerInformation.Password ?? Helpers.OAuthHelper.GetPresetFromName(this.OAuthToken.ServerInformation.Name).Password;
                }
            }
            else {
                // Without stored settings an empty object is created, so later code can read and
                // write ServerInformation without null checks.
                this.OAuthToken.ServerInformation = new DataModels.OAuthServerInformation();
            }
        }

        /// <summary>
        /// Fills both combos, selects the stored preset and grant type, and only then attaches the
        /// change handlers, so the initial selections do not run them.
        /// </summary>
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e) {

            this.RedirectUriTextBox.Text = "https://www.vendor-portal.example/oauth2-callback/";
            
            this._presetList = new List<string> {
                "Custom"
            };
            // Preset names follow Custom in the dictionary's enumeration order; with two presets
            // the list is Custom, first key, second key at indices 0, 1 and 2.
            this._presetList.AddRange(this.GetPresetNames());
            this.PresetComboBox.ItemsSource = this._presetList;
            this.PresetComboBox.SelectedIndex = 0;

            // The add order matters: the grant combo's SelectedIndex is compared with and stored
            // as the int GrantType, and the token request switches on 1 and 2, so each item's
            // index must equal its GrantTypes number.
            this.GrantTypeComboBox.Items.Add(GrantTypes.AuthorizationCodeFlow);
            this.GrantTypeComboBox.Items.Add(GrantTypes.ImplicitGrant);
            this.GrantTypeComboBox.Items.Add(GrantTypes.ClientCredentialsGrant);
            this.GrantTypeComboBox.Items.Add(GrantTypes.PasswordGrant);
            this.GrantTypeComboBox.Items.Add(GrantTypes.OAuth1);
            this.GrantTypeComboBox.SelectedIndex = 0;

            if (!string.IsNullOrEmpty(this.OAuthToken.ServerInformation.Name) && this._currentPresets.ContainsKey(this.OAuthToken.ServerInformation.Name)) {
                // A stored name that is not a preset key is shown as Custom. For a known preset,
                // the preset's URIs replace whatever URIs were stored.
                this.OAuthToken.ServerInformation.AuthUriString = this._currentPresets[this.OAuthToken.ServerInformation.Name].AuthUriString;
                this.OAuthToken.ServerInformation.AccessTokenUriString = this._currentPresets[this.OAuthToken.ServerInformation.Name].AccessTokenUriString;
                // IndexOf finds the name because _presetList was built from the same keys; no
                // handler runs for this change, since none is attached yet.
                this.PresetComboBox.SelectedIndex = this._presetList.IndexOf(this.OAuthToken.ServerInformation.Name);
            };
            
            // Records the entry now on screen, Custom or the stored preset, so the first switch
            // saves the form into the right slot.
            this._previousSelection = this.PresetComboBox.SelectedIndex;
            
            this.PresetComboBox.SelectionChanged += this.OnPresetComboBoxSelectionChanged; 
            
            this.GrantTypeComboBox.SelectionChanged += this.OnGrantTypeChanged;
            
            // PreviewKeyDown runs for any key pressed in the three URI boxes, before the key
            // changes the text.
            this.InitRequestUriTextBox.PreviewKeyDown += this.OnPresetTextBoxChanged;
            this.AuthenticationUriTextBox.PreviewKeyDown += this.OnPresetTextBoxChanged;
            this.AccessUriTextBox.PreviewKeyDown += this.OnPresetTextBoxChanged;

            // The grant combo still shows index 0 here; if the stored grant type differs,
            // ServerInformationToForm will change the selection and raise OnGrantTypeChanged, and
            // the flag makes that handler only update field visibility instead of copying the form
            // and switching to Custom. When they match, no selection change happens and the flag
            // stays false.
            if (this.GrantTypeComboBox.SelectedIndex != this.OAuthToken.ServerInformation.GrantType) {
                this._isPresetChanged = true;
            }
            // Fills the form from the stored settings, which for a known preset now carry the
            // preset's URIs.
            this.ServerInformationToForm(this.OAuthToken.ServerInformation);
        }

        /// <summary>
        /// Treats a key press in a URI box as a custom edit: form values are copied into the Custom
        /// slot and the combo is forced to Custom.
        /// </summary>
        private void OnPresetTextBoxChanged(object sender, System.Windows.Input.KeyEventArgs e) {
            
            this._currentCustomInputs.AuthUriString = this.AuthenticationUriTextBox.Text;
            this._currentCustomInputs.GrantType = this.GrantTypeComboBox.SelectedIndex;
            this._currentCustomInputs.AccessTokenUriString = this.AccessUriTextBox.Text;
            this._currentCustomInputs.Scope = this.ScopeTextBox.Text;
            this._currentCustomInputs.ClientId = this.ClientIdTextBox.Text;
            this._currentCustomInputs.ClientSecret = this.ClientSecretPasswordBox.Password;
            this._currentCustomInputs.AccessType = this.AccessTypeTextBox.Text;
            
            // If a preset was shown, this raises OnPresetComboBoxSelectionChanged while
            // _previousSelection still names that preset, so its credential fields are saved there
            // before the form is reloaded from the Custom slot just filled. If Custom was already
            // selected, no event fires.
            this.PresetComboBox.SelectedIndex = 0;
            this._previousSelection = 0;
        }

        /// <summary>
        /// Runs on each preset combo change after load, whether from the user or from code setting
        /// SelectedIndex to 0. It first saves the form into the slot of the entry being left, then
        /// loads the entry being entered.
        /// </summary>
        private void OnPresetComboBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {

            int currentSelection = this.PresetComboBox.SelectedIndex;

            // this way we save the changes of the custom entry, since custom scopes can be used.

            if (this._previousSelection == 0) {

                this._currentCustomInputs.InitUriString = this.InitRequestUriTextBox.Text;
                this._currentCustomInputs.AuthUriString = this.AuthenticationUriTextBox.Text;
                this._currentCustomInputs.AccessTokenUriString = this.AccessUriTextBox.Text;
                this._currentCustomInputs.Scope = this.ScopeTextBox.Text;
                this._currentCustomInputs.ClientId = this.ClientIdTextBox.Text;
                this._currentCustomInputs.ClientSecret = this.ClientSecretPasswordBox.Password;
                this._currentCustomInputs.AccessType = this.AccessTypeTextBox.Text;

                this._currentCustomInputs.UserName = this.UserNameTextBox.Text;
                this._currentCustomInputs.Password = this.PasswordPasswordBox.Password;
            } else {
                // A preset keeps only its user-editable values here: scope, client, access type
                // and user credentials; its URIs and grant type are not taken from the form.
                if (this._currentPresets.ContainsKey(this._presetList[this._previousSelection])) {
                    var key = this._presetList[this._previousSelection];
                    this._currentPresets[key].Scope = this.ScopeTextBox.Text;
                    this._currentPresets[key].ClientId = this.ClientIdTextBox.Text;
                    this._currentPresets[key].ClientSecret = this.ClientSecretPasswordBox.Password;
                    this._currentPresets[key].AccessType = this.AccessTypeTextBox.Text;
                    
                    this._currentPresets[key].UserName = this.UserNameTextBox.Text;
                    this._currentPresets[key].Password = this.PasswordPasswordBox.Password;
                }
            }

            if (currentSelection == 0) {

                // Loading the Custom slot sets the grant combo to its stored GrantType; when that
                // differs, the flag stops OnGrantTypeChanged from treating the change as a user
                // edit.
                if (this.GrantTypeComboBox.SelectedIndex != this._currentCustomInputs.GrantType) {
                    this._isPresetChanged = true;
                }
                
                this.ServerInformationToForm(this._currentCustomInputs);
                this._previousSelection = 0;
            } else {

                // Same guard for a preset: moving from Custom with Authorization Code selected to
                // a preset whose GrantType is Client Credentials sets the flag, so the raised
                // OnGrantTypeChanged only adjusts field visibility and the preset stays selected.
                if (this.GrantTypeComboBox.SelectedIndex != this._currentPresets[this._presetList[currentSelection]].GrantType) {
                    this._isPresetChanged = true;
                }

                this.ServerInformationToForm(this._currentPresets[this._presetList[currentSelection]]);
                // Set after the form is loaded, so the next switch saves into this preset.
                this._previousSelection = currentSelection;

            }
        }

        /// <summary>
        /// Handles grant changes from the user and from ServerInformationToForm, then shows only
        /// the fields the selected grant uses.
        /// </summary>
        private void OnGrantTypeChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {

            // A change not flagged by code counts as a user edit: the whole form, with the new
            // grant type, becomes the Custom entry and the preset combo switches to Custom. That
            // switch raises the selection handler, which saves the form again and reloads it from
            // the Custom slot; because the grant combo already equals that slot's GrantType, no
            // further grant change is raised.
            if (!this._isPresetChanged) {

                this._currentCustomInputs.InitUriString = this.InitRequestUriTextBox.Text;
                this._currentCustomInputs.AuthUriString = this.AuthenticationUriTextBox.Text;
                this._currentCustomInputs.GrantType = this.GrantTypeComboBox.SelectedIndex;
                this._currentCustomInputs.AccessTokenUriString = this.AccessUriTextBox.Text;
                this._currentCustomInputs.Scope = this.ScopeTextBox.Text;
                this._currentCustomInputs.ClientId = this.ClientIdTextBox.Text;
                this._currentCustomInputs.ClientSecret = this.ClientSecretPasswordBox.Password;
                this._currentCustomInputs.AccessType = this.AccessTypeTextBox.Text;
                this._currentCustomInputs.UserName = this.UserNameTextBox.Text;
                this._currentCustomInputs.Password = this.PasswordPasswordBox.Password;

                this.PresetComboBox.SelectedIndex = 0;
                this._previousSelection = 0;
            }


            // OAuth1 shows the init, authentication and access URIs and the client secret;
            // Password shows user name and password with access URI and secret; Client Credentials
            // shows only access URI and secret; Implicit shows only the authentication URI.
            // Authorization Code and any other value fall to default, which shows authentication
            // URI, access URI and secret.
            if (this.GrantTypeComboBox.SelectedItem is GrantTypes grantHandler) {
                switch (grantHandler) {

                    case GrantTypes.OAuth1:
                        this.PasswordLabel.Visibility = System.Windows.Visibility.Collapsed;
                        this.PasswordPasswordBox.Visibility = System.Windows.Visibility.Collapsed;
                        this.UserNameLabel.Visibility = System.Windows.Visibility.Collapsed;
                        this.UserNameTextBox.Visibility = System.Windows.Visibility.Collapsed;
                        
                        this.InitRequestUriLabel.Visibility = System.Windows.Visibility.Visible;
                        this.InitRequestUriTextBox.Visibility = System.Windows.Visibility.Visible;
                        this.AuthenticationUriLabel.Visibility = System.Windows.Visibility.Visible;
                        this.AuthenticationUriTextBox.Visibility = System.Windows.Visibility.Visible;
                        this.AccessUriLabel.Visibility = System.Windows.Visibility.Visible;
                        this.AccessUriTextBox.Visibility = System.Windows.Visibility.Visible;
                        this.ClientSecretLabel.Visibility = System.Windows.Visibility.Visible;
                        this.ClientSecretPasswordBox.Visibility = System.Windows.Visibility.Visible;
                        
                        break;
                    
                    case GrantTypes.PasswordGrant:
                        this.PasswordLabel.Visibility = System.Windows.Visibility.Visible;
                        this.PasswordPasswordBox.Visibility = System.Windows.Visibility.Visible;
                        this.UserNameLabel.Visibility = System.Windows.Visibility.Visible;
                        this.UserNameTextBox.Visibility = System.Windows.Visibility.Visible;
                        
                        this.InitRequestUriLabel.Visibility = System.Windows.Visibility.Collapsed;
                        this.InitRequestUriTextBox.Visibility = System.Windows.Visibility.Collapsed;
                        this.AuthenticationUriLabel.Visibility = System.Windows.Visibility.Collapsed;
                        this.AuthenticationUriTextBox.Visibility = System.Windows.Visibility.Collapsed;
                        this.AccessUriLabel.Visibility = System.Windows.Visibility.Visible;
                        this.AccessUriTextBox.Visibility = System.Windows.Visibility.Visible;
                        this.ClientSecretLabel.Visibility = System.Windows.Visibility.Visible;
                        this.ClientSecretPasswordBox.Visibility = System.Windows.Visibility.Visible;
                        
                        break;
                    
                    case GrantTypes.ClientCredentialsGrant:
                        this.PasswordLabel.Visibility = System.Windows.Visibility.Collapsed;
                        this.PasswordPasswordBox.Visibility = System.Windows.Visibility.Collapsed;
                        this.UserNameLabel.Visibility = System.Windows.Visibility.Collapsed;
                        this.UserNameTextBox.Visibility = System.Windows.Visibility.Collapsed;
                        
                        this.InitRequestUriLabel.Visibility = System.Windows.Visibility.Collapsed;
                        this.InitRequestUriTextBox.Visibility = System.Windows.Visibility.Collapsed;
                        this.AuthenticationUriLabel.Visibility = System.Windows.Visibility.Collapsed;
                        this.AuthenticationUriTextBox.Visibility = System.Windows.Visibility.Collapsed;
                        this.AccessUriLabel.Visibility = System.Windows.Visibility.Visible;
                        this.AccessUriTextBox.Visibility = System.Windows.Visibility.Visible;
                        this.ClientSecretLabel.Visibility = System.Windows.Visibility.Visible;
                        this.ClientSecretPasswordBox.Visibility = System.Windows.Visibility.Visible;
                        
                        break;
                    
                    case GrantTypes.ImplicitGrant:
                        this.PasswordLabel.Visibility = System.Windows.Visibility.Collapsed;
                        this.PasswordPasswordBox.Visibility = System.Windows.Visibility.Collapsed;
                        this.UserNameLabel.Visibility = System.Windows.Visibility.Collapsed;
                        this.UserNameTextBox.Visibility = System.Windows.Visibility.Collapsed;
                        
                        this.InitRequestUriLabel.Visibility = System.Windows.Visibility.Collapsed;
                        this.InitRequestUriTextBox.Visibility = System.Windows.Visibility.Collapsed;
                        this.AuthenticationUriLabel.Visibility = System.Windows.Visibility.Visible;
                        this.AuthenticationUriTextBox.Visibility = System.Windows.Visibility.Visible;
                        this.AccessUriLabel.Visibility = System.Windows.Visibility.Collapsed;
                        this.AccessUriTextBox.Visibility = System.Windows.Visibility.Collapsed;
                        this.ClientSecretLabel.Visibility = System.Windows.Visibility.Collapsed;
                        this.ClientSecretPasswordBox.Visibility = System.Windows.Visibility.Collapsed;
                        
                        break;
                    
                    default:

                        this.PasswordLabel.Visibility = System.Windows.Visibility.Collapsed;
                        this.PasswordPasswordBox.Visibility = System.Windows.Visibility.Collapsed;
                        this.UserNameLabel.Visibility = System.Windows.Visibility.Collapsed;
                        this.UserNameTextBox.Visibility = System.Windows.Visibility.Collapsed;
                        
                        this.InitRequestUriLabel.Visibility = System.Windows.Visibility.Collapsed;
                        this.InitRequestUriTextBox.Visibility = System.Windows.Visibility.Collapsed;
                        this.AuthenticationUriLabel.Visibility = System.Windows.Visibility.Visible;
                        this.AuthenticationUriTextBox.Visibility = System.Windows.Visibility.Visible;
                        this.AccessUriLabel.Visibility = System.Windows.Visibility.Visible;
                        this.AccessUriTextBox.Visibility = System.Windows.Visibility.Visible;
                        this.ClientSecretLabel.Visibility = System.Windows.Visibility.Visible;
                        this.ClientSecretPasswordBox.Visibility = System.Windows.Visibility.Visible;
                        
                        break;
                    
                }

            }
            else {
                // With no GrantTypes item selected, the same fields as the default case are shown.
                this.PasswordLabel.Visibility = System.Windows.Visibility.Collapsed;
                this.PasswordPasswordBox.Visibility = System.Windows.Visibility.Collapsed;
                this.UserNameLabel.Visibility = System.Windows.Visibility.Collapsed;
                this.UserNameTextBox.Visibility = System.Windows.Visibility.Collapsed;

                this.InitRequestUriLabel.Visibility = System.Windows.Visibility.Collapsed;
                this.InitRequestUriTextBox.Visibility = System.Windows.Visibility.Collapsed;
                this.AuthenticationUriLabel.Visibility = System.Windows.Visibility.Visible;
                this.AuthenticationUriTextBox.Visibility = System.Windows.Visibility.Visible;
                this.AccessUriLabel.Visibility = System.Windows.Visibility.Visible;
                this.AccessUriTextBox.Visibility = System.Windows.Visibility.Visible;
                this.ClientSecretLabel.Visibility = System.Windows.Visibility.Visible;
                this.ClientSecretPasswordBox.Visibility = System.Windows.Visibility.Visible;
            }

            // Cleared on every run, so a flag set by code covers only the one grant change it was
            // set for.
            this._isPresetChanged = false;
        }

        private void OnCancelButtonClick(object sender, System.Windows.RoutedEventArgs e) {
            // Setting DialogResult on a window shown with ShowDialog closes it and returns false
            // to the caller.
            this.DialogResult = false;
        }
        
        /// <summary>
        /// As an async void event handler, this method reports errors only through its own catch
        /// blocks; each exception ends in a message box and the dialog stays open.
        /// ConfigureAwait(true) resumes each await on the UI thread, which setting DialogResult and
        /// showing message boxes need.
        /// </summary>
        private async void OnRequestTokenButtonClick(object sender, System.Windows.RoutedEventArgs e) {

            try {

                int currentSelection = this.PresetComboBox.SelectedIndex;

                // Name becomes the selected preset's key when a preset is chosen and empty for
                // Custom.
                bool ok = this.FormToServerInformation(currentSelection != 0);

                if (!ok) {
                    return;
                }

                // Branches on the stored int, so the case numbers must match the GrantTypes
                // numbering; all values other than 1 and 2 take the interactive default path.
                var grant = this.OAuthToken.ServerInformation.GrantType;
                
                switch (grant) {

                    case 1: // Implicit
                        try {
                            // Implicit runs two steps: fetch a request token from the server
                            // settings with no existing token, then pass that token to
                            // GetAccessToken.
                            var resultToken = await Helpers.OAuthHelper.GetRequestTokenAsync(null, this.OAuthToken.ServerInformation).ConfigureAwait(true);
                            this.OAuthToken.Update(await Helpers.OAuthHelper.GetAccessToken(resultToken).ConfigureAwait(true));
                            this.DialogResult = true;
                        } catch (Exception ex) {
                            Helpers.MessageBoxHelper.ShowError(this, ex);
                        }
                        break;

                    case 2: // Client Credentials
                        try {
                            // Client Credentials needs no user interaction: a fresh
                            // WebAuthOAuthInfo is built from the settings and passed straight to
                            // GetAccessToken.
                            DataModels.WebAuthOAuthInfo token = new DataModels.WebAuthOAuthInfo(this.OAuthToken.ServerInformation);
                            this.OAuthToken.Update(await Helpers.OAuthHelper.GetAccessToken(token).ConfigureAwait(true));
                            this.DialogResult = true;
                        } catch (Exception ex) {
                            Helpers.MessageBoxHelper.ShowError(this, ex);
                        }
                        break;

                    default:

                        // Other grants go through a child authorisation dialog owned by this
                        // window and given the same OAuthToken.
                        OAuthGenericAuthorisationDialog dialog = new OAuthGenericAuthorisationDialog(this.OAuthToken) {
                            Owner = this,
                        };

                        // A cancelled child dialog returns without setting DialogResult, leaving
                        // this dialog open.
                        if (dialog.ShowDialog() == true) {
                            this.OAuthToken.Update(dialog.OAuthToken);
                        } else {
                            return; //Abort the request
                        }

                        if (this.OAuthToken == null) {
                            Helpers.MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditOAuthServerDialog_RequestingAnAuthorizationTokenWasNotPossible_"));
                            return;
                        }

                        // The token from the child dialog is completed with a GetAccessToken call
                        // before this dialog closes with success.
                        this.OAuthToken.Update(await Helpers.OAuthHelper.GetAccessToken(this.OAuthToken).ConfigureAwait(true));

                        this.DialogResult = true;

                        break;
                }

            } catch (Exception ex ) {
                Helpers.MessageBoxHelper.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Copies every form field into OAuthToken.ServerInformation, including fields hidden for
        /// the selected grant. The isPre argument decides the Name: the selected preset key, or
        /// empty for Custom, which marks the settings as not tied to a preset.
        /// </summary>
        private bool FormToServerInformation(bool isPre) {
            
            //If Name == null || Emtpy then OAuthServerInformation is a special configuration.
            this.OAuthToken.ServerInformation.Name = isPre ? this._presetList[this.PresetComboBox.SelectedIndex] : string.Empty;

            this.OAuthToken.ServerInformation.AccessTokenUriString = this.AccessUriTextBox.Text;
            this.OAuthToken.ServerInformation.Scope = this.ScopeTextBox.Text;
            this.OAuthToken.ServerInformation.ClientId = this.ClientIdTextBox.Text;
            this.OAuthToken.ServerInformation.ClientSecret = this.ClientSecretPasswordBox.Password;
            this.OAuthToken.ServerInformation.AccessType = this.AccessTypeTextBox.Text;
            // SelectedItem holds one of the GrantTypes values added in OnLoaded, converted here to
            // the int kept as GrantType; with nothing selected the cast throws and the caller's
            // catch reports it.
            this.OAuthToken.ServerInformation.GrantType = (int)this.GrantTypeComboBox.SelectedItem;
            this.OAuthToken.ServerInformation.InitUriString = this.InitRequestUriTextBox.Text;
            this.OAuthToken.ServerInformation.AuthUriString = this.AuthenticationUriTextBox.Text;
            this.OAuthToken.ServerInformation.UserName = this.UserNameTextBox.Text;
            this.OAuthToken.ServerInformation.Password = this.PasswordPasswordBox.Password;

            return true;
        }

        /// <summary>
        /// Null fields show as empty text. The grant combo is set last because that selection
        /// change can raise OnGrantTypeChanged; callers set _isPresetChanged first when the grant
        /// type will differ.
        /// </summary>
        private void ServerInformationToForm(DataModels.OAuthServerInformation serverInformation) {
            this.InitRequestUriTextBox.Text = serverInformation.InitUriString ?? string.Empty;
            this.AuthenticationUriTextBox.Text = serverInformation.AuthUriString ?? string.Empty;
            this.AccessUriTextBox.Text = serverInformation.AccessTokenUriString ?? string.Empty;
            this.ScopeTextBox.Text = serverInformation.Scope ?? string.Empty;
            this.ClientIdTextBox.Text = serverInformation.ClientId ?? string.Empty;
            this.ClientSecretPasswordBox.Password = serverInformation.ClientSecret ?? string.Empty;
            this.AccessTypeTextBox.Text = serverInformation.AccessType ?? string.Empty;
            this.UserNameTextBox.Text = serverInformation.UserName ?? string.Empty; 
            this.PasswordPasswordBox.Password = serverInformation.Password ?? string.Empty;    
            this.GrantTypeComboBox.SelectedItem = (GrantTypes)serverInformation.GrantType;
        }

        /// <summary>
        /// Returns the preset keys in dictionary enumeration order, which fixes each preset's combo
        /// index as its position here plus one for the Custom entry.
        /// </summary>
        private List<string> GetPresetNames() {
            var tmp = new List<string>();
            foreach (var element in this._currentPresets) {
                tmp.Add(element.Key);
            }

            return tmp;
        }
    }
}
