/*
 * A WPF templated control that lets the user pick a web authentication method (none, Basic,
 * Bearer, abas or OAuth) and enter its credentials, showing only the fields the chosen method
 * needs. InitializeTemplate looks up the template parts and wires the combo box and the OAuth
 * button. It then fills the combo box with the normal set of supported methods. The selection
 * handler toggles panel visibility for one of two layouts, chosen by FormLayout. WebAuthToForm
 * loads a stored WebAuthInfo into the fields, and FormToWebAuth builds one back from them; both
 * read parts that InitializeTemplate looks up or stores.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Generic;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Enthält den Template für die Web-Authentifizierung (Basic, Bearer, abas und OAuth)
    /// </summary>
    internal class Authenticator : Obdenix.Controls.TemplateControl
    {
        static Authenticator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Authenticator), new FrameworkPropertyMetadata(typeof(Authenticator)));
        }

        /// <summary>
        /// Defaults to true and is read in InitializeTemplate to decide which template parts to
        /// fetch; the selection handler reads it again and expects the panels of that same layout,
        /// so it has to be set before the template is applied.
        /// </summary>
        public static readonly DependencyProperty FormLayoutProperty =
            DependencyProperty.Register("FormLayout", typeof(Boolean), typeof(Authenticator), new FrameworkPropertyMetadata(true));
        public  Boolean FormLayout
        {
            get { return (Boolean) GetValue(FormLayoutProperty); }
            set { SetValue(FormLayoutProperty, value); }
        }

        /// <summary>
        /// Its items are Authentication values; FormToWebAuth reads the selected one to decide
        /// which WebAuthInfo subtype to build.
        /// </summary>
        internal ComboBox AuthenticationTypeComboBox { get; private set; }
        protected CodeTextBox BearerAuthTextBox { get; set; }
        
        protected Label AuthenticationLabel { get; set; }
        protected StackPanel OAuthAuthentication { get; set; }
        protected Button OAuthButton { get; set; }
        protected Button OAuthServerButton { get; set; }
        /// <summary>
        /// Shared between the OAuth server dialog, WebAuthToForm and FormToWebAuth; the dialog
        /// edits it in place, and loading a stored OAuth entry replaces the reference.
        /// </summary>
        protected WebAuthOAuthInfo OAuthToken { get; set; }
        
        protected StackPanel BasicAuthStackPanel { get; set; }
        protected StackPanel BasicAuthenticationUserPanel { get; set; }
        protected StackPanel BasicAuthenticationPasswordPanel { get; set; }
        protected StackPanel BearerAuthenticationPanel { get; set; }
        
        /// <summary>
        /// Part lookup and event wiring; the selection handler and both transfer methods depend on
        /// what is stored here.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
            this.AuthenticationTypeComboBox = GetTemplateChild("AuthenticationTypeComboBox") as ComboBox;
            // The form layout uses one combined user/password panel plus a label whose text
            // changes; the other layout uses separate user, password and bearer panels.
            if (FormLayout)
            {
                this.BasicAuthStackPanel = GetTemplateChild("BasicAuthentication") as StackPanel;
                this.AuthenticationLabel = GetTemplateChild("AuthenticationLabel") as Label;
            }
            else
            {
                this.BasicAuthenticationUserPanel = GetTemplateChild("BasicAuthenticationUserPanel") as StackPanel;
                this.BasicAuthenticationPasswordPanel = GetTemplateChild("BasicAuthenticationPasswordPanel") as StackPanel;
                this.BearerAuthenticationPanel = GetTemplateChild("BearerAuthenticationPanel") as StackPanel;
            }
            this.BearerAuthTextBox = GetTemplateChild("BearerAuthenticationCodeTextBox") as CodeTextBox;
            this.OAuthAuthentication = GetTemplateChild("OAuthAuthentication") as StackPanel;
            // Subscribed before ModifyAuthOptions so that its SelectedIndex = 0 fires this handler
            // and sets the initial panel visibility.
            this.AuthenticationTypeComboBox.SelectionChanged += AuthenticationType_SelectionChanged;
            ModifyAuthOptions(AuthHelper.GetSupportedAuthMethods(AuthModifier.Normal));
            
            // The '!' only silences the nullable warning; a template without this button fails at
            // the Click subscription on the next line.
            OAuthButton = (GetTemplateChild("OAuthButton") as Button)!;
            OAuthButton.Click += OAuth_EditServer;
            // Starts with an empty token object that the server dialog fills in.
            OAuthToken = new WebAuthOAuthInfo();
        }

        private void AuthenticationType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first newly selected item counts; a value outside the four handled cases
            // leaves all visibilities unchanged.
            var authType = e.AddedItems[0] as Authentication?;
            if (FormLayout)
            {
                if (authType == Authentication.None)
                {
                    this.AuthenticationLabel.Visibility = Visibility.Collapsed;
                    this.BasicAuthStackPanel.Visibility = Visibility.Collapsed;
                    this.BearerAuthTextBox.Visibility = Visibility.Collapsed;
                    this.OAuthAuthentication.Visibility = Visibility.Collapsed;
                }
                else if (authType == Authentication.Basic || authType == Authentication.abas)
                {
                    // Basic and abas share the same user and password fields and differ only in
                    // the type of object FormToWebAuth builds.
                    this.AuthenticationLabel.Visibility = Visibility.Visible;
                    this.AuthenticationLabel.Content = "User / Password";
                    this.BasicAuthStackPanel.Visibility = Visibility.Visible;
                    this.BearerAuthTextBox.Visibility = Visibility.Collapsed;
                    this.OAuthAuthentication.Visibility = Visibility.Collapsed;
                }
                else if (authType == Authentication.Bearer)
                {
                    this.AuthenticationLabel.Visibility = Visibility.Visible;
                    this.AuthenticationLabel.Content = "Token";
                    this.BearerAuthTextBox.Visibility = Visibility.Visible;
                    this.BasicAuthStackPanel.Visibility = Visibility.Collapsed;
                    this.OAuthAuthentication.Visibility = Visibility.Collapsed;
                }
                else if (authType == Authentication.OAuth)
                {
                    this.AuthenticationLabel.Visibility = Visibility.Collapsed;
                    this.BasicAuthStackPanel.Visibility = Visibility.Collapsed;
                    this.BearerAuthTextBox.Visibility = Visibility.Collapsed;
                    this.OAuthAuthentication.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // In this layout the bearer text box stays as it is and its surrounding panel is
                // toggled instead.
                if (authType == Authentication.None)
                {
                    this.BasicAuthenticationUserPanel.Visibility = Visibility.Collapsed;
                    this.BasicAuthenticationPasswordPanel.Visibility = Visibility.Collapsed;
                    this.BearerAuthenticationPanel.Visibility = Visibility.Collapsed;
                    this.OAuthAuthentication.Visibility = Visibility.Collapsed;
                }
                else if (authType == Authentication.Basic || authType == Authentication.abas)
                {
                    this.BasicAuthenticationUserPanel.Visibility = Visibility.Visible;
                    this.BasicAuthenticationPasswordPanel.Visibility = Visibility.Visible;
                    this.BearerAuthenticationPanel.Visibility = Visibility.Collapsed;
                    this.OAuthAuthentication.Visibility = Visibility.Collapsed;
                }
                else if (authType == Authentication.Bearer)
                {
                    this.BearerAuthenticationPanel.Visibility = Visibility.Visible;
                    this.BasicAuthenticationUserPanel.Visibility = Visibility.Collapsed;
                    this.BasicAuthenticationPasswordPanel.Visibility = Visibility.Collapsed;
                    this.OAuthAuthentication.Visibility = Visibility.Collapsed;
                }
                else if (authType == Authentication.OAuth)
                {
                    this.BasicAuthenticationUserPanel.Visibility = Visibility.Collapsed;
                    this.BasicAuthenticationPasswordPanel.Visibility = Visibility.Collapsed;
                    this.BearerAuthenticationPanel.Visibility = Visibility.Collapsed;
                    this.OAuthAuthentication.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// öffnet den EditOAuthServerDialog, wird im Button "Authentifizieren" verwendet
        /// </summary>
        private void OAuth_EditServer(object sender, EventArgs e)
        {
            this.TryRun(() =>
            {
                // ShowDialog blocks until the dialog closes; the owner window is found by walking
                // up the visual tree and may be null.
                new EditOAuthServerDialog(OAuthToken) { Owner = GetParentWindow(this) }.ShowDialog();
                // The caption changes only when the dialog leaves a valid access token;
                // FormToWebAuth later treats this caption as the sign that OAuth is authorized.
                if (OAuthToken.AccessTokenNotNullAndValid())
                {
                    var buttonTmp = GetTemplateChild("OAuthButton") as Button;
                    buttonTmp!.Content = ResourcesHelper.GetValue("_General_Authorized_UpdateToken");
                }
            });
        }
        
        /// <summary>
        /// überträgt gespeicherte Authentifizierungsdaten in das Formular
        /// </summary>
        public void WebAuthToForm(WebAuthInfo webAuth)
        {
            // Dispatches on the runtime type; an argument of any other type, including null,
            // leaves the form unchanged.
            switch (webAuth)
            {
                case WebAuthBasicInfo basicInfo:
                    // IndexOf returns -1 when Basic is not among the current options, which clears
                    // the selection; otherwise setting the index fires the selection handler, so
                    // the panels switch before the fields are filled.
                    AuthenticationTypeComboBox.SelectedIndex = AuthenticationTypeComboBox.Items.IndexOf(Authentication.Basic);
                    var userTextBox = GetTemplateChild("BasicAuthenticationUserTextBox") as TextBox;
                    var basicAuthPasswordTextBox = GetTemplateChild("BasicAuthenticationPasswordTextBox") as ShowHidePasswordBox;
                    userTextBox!.Text = basicInfo.UserName;
                    basicAuthPasswordTextBox!.Password = basicInfo.Password;
                    break;
                case WebAuthBearerInfo bearerInfo:
                    AuthenticationTypeComboBox.SelectedIndex = AuthenticationTypeComboBox.Items.IndexOf(Authentication.Bearer);
                    BearerAuthTextBox.Text = bearerInfo.Token;
                    break;
                // abas writes into the same user and password fields as Basic.
                case WebAuthAbasInfo basicInfo:
                    AuthenticationTypeComboBox.SelectedIndex = AuthenticationTypeComboBox.Items.IndexOf(Authentication.abas);
                    var UserTextBox = GetTemplateChild("BasicAuthenticationUserTextBox") as TextBox;
                    var BasicAuthPasswordTextBox = GetTemplateChild("BasicAuthenticationPasswordTextBox") as ShowHidePasswordBox;
                    UserTextBox!.Text = basicInfo.UserName;
                    BasicAuthPasswordTextBox!.Password = basicInfo.Password;
                    break;
                case WebAuthOAuthInfo oAuthInfo:
                    AuthenticationTypeComboBox.SelectedIndex = AuthenticationTypeComboBox.Items.IndexOf(Authentication.OAuth);
                    // This case alone throws when the button part is missing.
                    if (GetTemplateChild("OAuthButton") is not Button oAuthTmpButton)
                    {
                        throw new System.Xaml.XamlException("The template did not return a valid button object.");
                    }
                    // Marks the entry as authorized without checking the token; FormToWebAuth
                    // checks validity when the form is read back.
                    oAuthTmpButton.Content = ResourcesHelper.GetValue("_General_Authorized_UpdateToken");
                    // Replacing the shared reference makes the dialog and FormToWebAuth work on
                    // the loaded object.
                    OAuthToken = oAuthInfo;
                    break;
            }
        }

        /// <summary>
        /// modifiziert das WebAuthInfo-Objekt anhand der vergebenen Einstellungen
        /// </summary>
        public WebAuthInfo FormToWebAuth()
        {
            var selectedItem = AuthenticationTypeComboBox.SelectedItem as Authentication?;
            switch (selectedItem.Value)
            {
                // Covers None and any value without its own case.
                default:
                    return null;
                    
                case Authentication.Basic:
                    var userTextBox = GetTemplateChild("BasicAuthenticationUserTextBox") as TextBox;
                    var basicAuthPasswordTextBox = GetTemplateChild("BasicAuthenticationPasswordTextBox") as ShowHidePasswordBox;
                    // AuthenticationType is stored as the enum member's name, e.g. "Basic".
                    var basicAuth = new WebAuthBasicInfo
                    {
                        AuthenticationType = Authentication.Basic.ToString(),
                        UserName = userTextBox!.Text, Password = basicAuthPasswordTextBox!.Password
                    };
                    return basicAuth;
                        
                case Authentication.Bearer:
                    var bearerAuth = new WebAuthBearerInfo
                    {
                        AuthenticationType = Authentication.Bearer.ToString(),
                        Token = this.BearerAuthTextBox.Text
                    };
                    return bearerAuth;          
                    
                case Authentication.abas:
                    var abasAuthTextBox = GetTemplateChild("BasicAuthenticationUserTextBox") as TextBox;
                    var abasAuthPasswordTextBox = GetTemplateChild("BasicAuthenticationPasswordTextBox") as ShowHidePasswordBox;
                    var abasAuth = new WebAuthAbasInfo()
                    {
                        AuthenticationType = Authentication.abas.ToString(),
                        UserName = abasAuthTextBox!.Text, Password = abasAuthPasswordTextBox!.Password
                    };
                    return abasAuth;         
                    
                case Authentication.OAuth:
                    var oAuthButton = GetTemplateChild("OAuthButton") as Button;
                    // The cast to object makes this a reference comparison: it holds only when
                    // Content is the same instance that ResourcesHelper.GetValue returns now.
                    // Otherwise the button counts as not authorized and null is returned.
                    if (oAuthButton!.Content != (object)ResourcesHelper.GetValue("_General_Authorized_UpdateToken"))
                    {
                        return null;
                    }
                    OAuthToken.AuthenticationType = Authentication.OAuth.ToString();
                    // A still valid token is returned as is, without a new request.
                    if (OAuthToken.AccessTokenNotNullAndValid())
                    {
                        oAuthButton.Content = ResourcesHelper.GetValue("_General_Authorized_UpdateToken");
                        return OAuthToken;
                    }
                    
                    // Requests a fresh token; .Result blocks the calling thread until the
                    // asynchronous call completes.
                    var tmp = OAuthHelper.GetAccessToken(OAuthToken).Result;
                    if (tmp.AccessTokenNotNullAndValid())
                    {
                        // The new values go into the shared object through Update, so the caller
                        // receives the same instance the dialog edits.
                        OAuthToken.Update(tmp);
                        oAuthButton.Content = ResourcesHelper.GetValue("_General_Authorized_UpdateToken");
                        return OAuthToken;
                    }
                    // Reached only when the fresh token is not valid either; the message text
                    // comes from the resources.
                    throw new Obdenix.Common.Exceptions.MessageException(ResourcesHelper.GetValue("Authenticator_NoValidAccessTokenCouldBeObtained_"));
            }
        }

        /// <summary>
        /// verändert die Auswahlmöglichkeiten an Authorisierungswegen
        /// </summary>
        public void ModifyAuthOptions(List<Authentication> auths)
        {
            // Returns silently when called before the template has been applied, leaving the
            // options unchanged.
            if (this.AuthenticationTypeComboBox == null) return;
            this.AuthenticationTypeComboBox.ItemsSource = auths;
            // Selecting the first option fires the selection handler, so the visible panels always
            // match the new first entry.
            this.AuthenticationTypeComboBox.SelectedIndex = 0;
        }
        
        /// <summary>
        /// ermittelt das übergeordnete Fenster
        /// </summary>
        private static Window GetParentWindow(DependencyObject child)
        {
            // Climbs one visual parent per call until a Window is found; reaching the root without
            // one yields null.
            var parentObject = VisualTreeHelper.GetParent(child);
            
            if (parentObject == null) return null;
            if (parentObject is Window parent) return parent;
            
            // use recursion to proceed with next level
            return GetParentWindow(parentObject);
        }
    }
}
