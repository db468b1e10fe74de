namespace Obdenix.Designer.Controls
{
    using System;
    using System.Windows;

    public partial class WebViewAuthenticationDialog : ControlValueBindingEditor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WebViewAuthenticationDialog" /> class.
        /// </summary>
        public WebViewAuthenticationDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets the authentication object of this dialog.
        /// </summary>
        public WebViewAuthentication Authentication { get; set; }

        /// <summary>
        /// Called when loaded.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="args"> Unused event args. </param>
        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            // The list holds the enum values themselves, so IndexOf on the model's Type finds the
            // matching row; a type missing from this list gives index -1 and no selection.
            this.AuthenticationTypeComboBox.Items.Add(WebViewAuthenticationType.Unauthorized);
            this.AuthenticationTypeComboBox.Items.Add(WebViewAuthenticationType.JsFormAuth);
            this.AuthenticationTypeComboBox.Items.Add(WebViewAuthenticationType.BasicAuth);
            this.AuthenticationTypeComboBox.Items.Add(WebViewAuthenticationType.WindowsAuth);

            // model is a clone of the link object: we edit this model from the view
            var authentication = this.Value as WebViewAuthentication;
            // The edited value is always a copy or a fresh instance, so the original object stays
            // untouched until the editor's value is taken over.
            if (authentication == null)
            {
                this.Authentication = new WebViewAuthentication();
            }
            else
            {
                this.Authentication = new WebViewAuthentication(authentication);
            }

            // Value is pointed at the working copy, so every later edit to Authentication is what
            // this editor hands back.
            this.Value = this.Authentication;

            // The view is filled before the handlers are attached, so setting the text boxes here
            // does not write back into the model.
            this.UpdateViewFromModel();

            this.AuthenticationTypeComboBox.SelectionChanged += this.AuthenticationTypeComboBox_OnSelectionChanged;
            this.UsernameTextBox.TextChanged += this.OnTextChanged;
            this.PasswordTextBox.TextChanged += this.OnTextChanged;
            this.UsernameControlIdTextBox.TextChanged += this.OnTextChanged;
            this.PasswordControlIdTextBox.TextChanged += this.OnTextChanged;
            this.LoginButtonIdTextBox.TextChanged += this.OnTextChanged;
        }

        /// <summary>
        /// Called when selection changed.
        /// </summary>
        /// <param name="sender"> The sending object. </param>
        /// <param name="args"> Event args. </param>
        private void AuthenticationTypeComboBox_OnSelectionChanged(object sender, EventArgs args)
        {
            // The model is read first so that typed text survives; the view is then redrawn to
            // show or hide the fields for the new type.
            this.UpdateModelFromView();
            this.UpdateViewFromModel();
        }

        /// <summary>
        /// Called on text changed event.
        /// </summary>
        /// <param name="sender"> The sending object. </param>
        /// <param name="args"> Event args. </param>
        private void OnTextChanged(object sender, EventArgs args)
        {
            // Every keystroke writes all fields back, not only the one that changed.
            this.UpdateModelFromView();
        }

        /// <summary>
        /// This method updates the view based on the model.
        /// </summary>
        private void UpdateViewFromModel()
        {
            var type = this.Authentication.Type;
            this.AuthenticationTypeComboBox.SelectedIndex = this.AuthenticationTypeComboBox.Items.IndexOf(type);

            this.UsernameTextBox.Text = this.Authentication.Username;
            this.PasswordTextBox.Text = this.Authentication.Password;
            this.UsernameControlIdTextBox.Text = this.Authentication.UsernameControlID;
            this.PasswordControlIdTextBox.Text = this.Authentication.PasswordControlID;
            this.LoginButtonIdTextBox.Text = this.Authentication.LoginButtonID;

            // Unauthorized hides every input, JsFormAuth shows both credentials and page element
            // IDs, and every other type shows only the credentials.
            if (this.Authentication.Type == WebViewAuthenticationType.Unauthorized)
            {
                this.SetCredentialsInputVisibility(false);
                this.SetContolsInputVisibility(false);
            }
            else if (this.Authentication.Type == WebViewAuthenticationType.JsFormAuth)
            {
                this.SetCredentialsInputVisibility(true);
                this.SetContolsInputVisibility(true);
            }
            else
            {
                this.SetCredentialsInputVisibility(true);
                this.SetContolsInputVisibility(false);
            }
        }

        /// <summary>
        /// This method updates the model based on the view.
        /// </summary>
        private void UpdateModelFromView()
        {
            // The cast assumes a selected item; with nothing selected, SelectedItem is null and
            // unboxing it throws.
            this.Authentication.Type = (WebViewAuthenticationType)this.AuthenticationTypeComboBox.SelectedItem;
            this.Authentication.Username = this.UsernameTextBox.Text;
            this.Authentication.Password = this.PasswordTextBox.Text;
            this.Authentication.UsernameControlID = this.UsernameControlIdTextBox.Text;
            this.Authentication.PasswordControlID = this.PasswordControlIdTextBox.Text;
            this.Authentication.LoginButtonID = this.LoginButtonIdTextBox.Text;
        }

        /// <summary>
        /// This method sets credentials visibilty.
        /// </summary>
        /// <param name="vis">if set to <c>true</c> [vis].</param>
        private void SetCredentialsInputVisibility(bool vis)
        {
            this.UsernameLabel.Visibility = vis ? Visibility.Visible : Visibility.Collapsed;
            this.UsernameTextBox.Visibility = vis ? Visibility.Visible : Visibility.Collapsed;
            this.PasswordLabel.Visibility = vis ? Visibility.Visible : Visibility.Collapsed;
            this.PasswordTextBox.Visibility = vis ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// This method sets controls input visibility.
        /// </summary>
        /// <param name="vis">if set to <c>true</c> [vis].</param>
        private void SetContolsInputVisibility(bool vis)
        {
            this.UsernameControlLabel.Visibility = vis ? Visibility.Visible : Visibility.Collapsed;
            this.UsernameControlIdTextBox.Visibility = vis ? Visibility.Visible : Visibility.Collapsed;
            this.PasswordControlLabel.Visibility = vis ? Visibility.Visible : Visibility.Collapsed;
            this.PasswordControlIdTextBox.Visibility = vis ? Visibility.Visible : Visibility.Collapsed;
            this.LoginButtonLabel.Visibility = vis ? Visibility.Visible : Visibility.Collapsed;
            this.LoginButtonIdTextBox.Visibility = vis ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
