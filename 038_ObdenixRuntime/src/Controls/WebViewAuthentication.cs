/*
 * Holds the login data for a web view prompt: the auth type, the username and password, and the
 * IDs of the login button and input controls. RefreshCredentials decrypts both credentials in
 * place. When either one contains script code, it prepares that code once and evaluates it on
 * every call, replacing the property with the result.
 */
using Obdenix.Common;
using System.Threading.Tasks;
using System.Xml.Serialization;


namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// Implements a simple auth mode for the elements of the ui.webview
    /// It allows credentials and their referenced fields to be used as authentication information for a webview login prompt.
    /// </summary>
    public class WebViewAuthentication
    {
        /// <summary>
        /// Caches the prepared script for the username; once set, it replaces whatever Username
        /// holds on later refreshes.
        /// </summary>
        private PreparedText _usernamePreparedText = null;
        private PreparedText _passwordPreparedText = null;

        public WebViewAuthenticationType Type { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string LoginButtonID { get; set; }
        public string UsernameControlID { get; set; }
        public string PasswordControlID { get; set; }

        /// <summary>
        /// Without a type given, the mode defaults to Unauthorized.
        /// </summary>
        public WebViewAuthentication()
            :this(WebViewAuthenticationType.Unauthorized)
        {    
        }

        public WebViewAuthentication(WebViewAuthenticationType type)
        {
            Type = type;
            // Empty strings keep the IsNullOrEmpty and ContainsCode checks in RefreshCredentials
            // away from null properties.
            Username = string.Empty;
            Password = string.Empty;
            LoginButtonID = string.Empty;
            UsernameControlID = string.Empty;
            PasswordControlID = string.Empty;
        }

        public async Task RefreshCredentials()
        {
            try
            {
                // If decryption throws, Username keeps its previous value and processing
                // continues.
                Username = CryptoBase.DecryptText(Username);
            }
            catch { }

            try
            {
                Password = CryptoBase.DecryptText(Password);
            }
            catch { }

            // ContainsCode is checked only while no prepared text is cached, so the script is
            // prepared at most once.
            if (_usernamePreparedText == null && !Username.IsNullOrEmpty() && ScriptHelper.ContainsCode(Username))
            {
                var preparedText = await ScriptHelper.PrepareEvalTextAsync(Username, true).ConfigureAwait(false);
                _usernamePreparedText = preparedText;
            }
            // Runs again on every refresh, so a script-derived value is recomputed each time.
            if (_usernamePreparedText != null)
                Username = await ScriptHelper.EvalPreparedTextAsync(_usernamePreparedText).ConfigureAwait(false);


            if (_passwordPreparedText == null && !Password.IsNullOrEmpty() && ScriptHelper.ContainsCode(Password))
            {
                var preparedText = await ScriptHelper.PrepareEvalTextAsync(Password, true).ConfigureAwait(false);
                _passwordPreparedText = preparedText;
            }
            if (_passwordPreparedText != null)
                Password = await ScriptHelper.EvalPreparedTextAsync(_passwordPreparedText).ConfigureAwait(false);
        }
    }
}
