/*
 * Token-based web authentication that signs in with a user name and password.
 * GetAuthenticatedHttpClient passes the target URI and both credentials to
 * AuthHelper.GetAbasAuthenticatedHttpClientAsync and returns its client. Cloning copies both
 * credentials. The XML writers add them only when both are non-blank, with the password passed
 * through CryptoBase.EncryptText.
 */
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Json;

namespace Obdenix.Designer.DataModels
{
    class WebAuthAbasInfo : TokenBasedWebAuthInfo
    {
        public string UserName { get; set; }

        [JsonConverter(typeof(PasswordJsonConverter))]
        public string Password { get; set; }

        public override async Task<HttpClient> GetAuthenticatedHttpClient(System.Uri uri)
        {
            // ConfigureAwait(false) lets the rest of the method run without returning to the
            // caller's context.
            return await AuthHelper.GetAbasAuthenticatedHttpClientAsync(uri, UserName, Password).ConfigureAwait(false);
        }

        protected override object CloneOverride()
        {
            return new WebAuthAbasInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<WebAuthAbasInfo>(c =>
            {
                c.UserName = UserName;
                c.Password = Password;
            }));
        }

        public override void WriteXmlElements(XmlTextWriter writer)
        {
            base.WriteXmlElements(writer);
            // If either value is blank, neither is written; a user name with an empty password
            // leaves both out.
            if (!UserName.IsNullOrWhiteSpace() && !Password.IsNullOrWhiteSpace())
            {
                writer.WriteElementString("UserName", UserName);
                writer.WriteElementString("Password", CryptoBase.EncryptText(Password));
            }
        }

        public override void WriteXmlAttributes(XmlTextWriter writer)
        {
            base.WriteXmlAttributes(writer);
            if (!UserName.IsNullOrWhiteSpace() && !Password.IsNullOrWhiteSpace())
            {
                writer.WriteAttributeString("UserName", UserName);
                writer.WriteAttributeString("Password", CryptoBase.EncryptText(Password));
            }
        }
    }
}
