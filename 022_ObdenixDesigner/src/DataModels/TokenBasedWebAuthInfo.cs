using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Sign-in method that uses a token and supplies an authenticated HttpClient.
    /// </summary>
    abstract class TokenBasedWebAuthInfo : WebAuthInfo
    {
        /// <summary>
        /// The property is private, so it is set only by this class, for example when
        /// CloneProperties copies it.
        /// </summary>
        private string Token { get; set; }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<TokenBasedWebAuthInfo>(c =>
            {
                c.Token = Token;
            }));
        }

        public override void WriteXmlElements(XmlTextWriter writer)
        {
            base.WriteXmlElements(writer);
            // Nothing is written when the token is null or whitespace.
            if (!Token.IsNullOrWhiteSpace())
            {
                writer.WriteElementString("Token", Token);
            }
        }

        public override void WriteXmlAttributes(XmlTextWriter writer)
        {
            base.WriteXmlAttributes(writer);
            if (!Token.IsNullOrWhiteSpace())
            {
                writer.WriteAttributeString("Token", Token);
            }
        }


        /// <summary>
        /// Get an authenticated HTTPClient if required and possible
        /// </summary>
        public abstract Task<HttpClient> GetAuthenticatedHttpClient(System.Uri uri);
    }

    /// <summary>
    /// Token returned by a user login, together with the time it expires, as the box answers them.
    /// </summary>
    public class UserTokenResponse
    {
        [Newtonsoft.Json.JsonProperty("UserAccessToken")]
        public string Token { get; set; }

        [Newtonsoft.Json.JsonProperty("ValidUntil")]
        public System.DateTime Expires { get; set; }
    }
}
