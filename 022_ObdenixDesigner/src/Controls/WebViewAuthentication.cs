/*
 * Authentication settings for a web view: an authentication type, login credentials and the IDs of
 * the page's username, password and login button controls. An instance starts empty with type
 * Unauthorized, or is copied from another instance through CloneProperties. ToXaml writes the
 * settings as attributes, with the credentials encrypted.
 */
using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Json;
using System.Xml;

namespace Obdenix.Designer.Controls
{


    public class WebViewAuthentication : InfoObject
    {
        public WebViewAuthenticationType Type { get; set; }

        [JsonConverter(typeof(PasswordJsonConverter))]
        public string Username { get; set; }

        [JsonConverter(typeof(PasswordJsonConverter))]
        public string Password { get; set; }

        public string LoginButtonID { get; set; }
        public string UsernameControlID { get; set; }
        public string PasswordControlID { get; set; }


        public WebViewAuthentication() : this(WebViewAuthenticationType.Unauthorized) { }

        public WebViewAuthentication(WebViewAuthenticationType type)
        {
            Type = type;
            Username = string.Empty;
            Password = string.Empty;
            LoginButtonID = string.Empty;
            UsernameControlID = string.Empty;
            PasswordControlID = string.Empty;

        }

        /// <summary>
        /// Copies every field from auth, so auth must not be null.
        /// </summary>
        public WebViewAuthentication(WebViewAuthentication auth)
        {
            CloneProperties(auth);
        }

        public void CloneProperties(WebViewAuthentication auth)
        {
            Type = auth.Type;
            Username = auth.Username;
            Password = auth.Password;
            LoginButtonID = auth.LoginButtonID;
            UsernameControlID = auth.UsernameControlID;
            PasswordControlID = auth.PasswordControlID;
        }

        /// <summary>
        /// Writes attributes only, onto whatever element the caller has open, and a null writer
        /// writes nothing. The type goes out as its integer value, and both credentials pass
        /// through CryptoBase.EncryptText.
        /// </summary>
        public void ToXaml(XmlTextWriter? writer)
        {

            if (null != writer)
            {
                writer.WriteAttributeString("AuthType", ((int)Type).ToString());
                writer.WriteAttributeString("LoginName", CryptoBase.EncryptText(Username));
                writer.WriteAttributeString("LoginNameInput", UsernameControlID);
                writer.WriteAttributeString("LoginPassword", CryptoBase.EncryptText(Password));
                writer.WriteAttributeString("LoginPasswordInput", PasswordControlID);
                writer.WriteAttributeString("LoginButton", LoginButtonID);
            }
        }
    }

}
