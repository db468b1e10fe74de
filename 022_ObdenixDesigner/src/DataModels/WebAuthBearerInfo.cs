/*
 * Bearer web authentication from one token. GetAuthHeader passes the stored token text through
 * ScriptHelper.EvalText and sends the result under the Bearer scheme. The inherited XML writers
 * therefore store the evaluated token, not the raw text. Equals and cloning cover only the token.
 */
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Json;

namespace Obdenix.Designer.DataModels
{
    class WebAuthBearerInfo : HeaderBasedWebAuthInfo
    {
        [JsonConverter(typeof(PasswordJsonConverter))]
        public string Token { get; set; }

        public override AuthenticationHeaderValue GetAuthHeader()
        {
            return new AuthenticationHeaderValue("Bearer", ScriptHelper.EvalText(Token, null, true, false, false));
        }

        public override bool Equals(object obj)
        {
            if (obj is WebAuthBearerInfo info)
            {
                // A null token equals only another null token. A non-null one compares by
                // invariant-culture rules.
                if (Token != null)
                {
                    return Token.Equals(info.Token, System.StringComparison.InvariantCulture);
                }
                else return (info.Token == null);
            }
            else return false;
        }
        protected override object CloneOverride()
        {
            return new WebAuthBearerInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<WebAuthBearerInfo>(c =>
            {
                c.Token = Token;
            }));
        }
    }
}
