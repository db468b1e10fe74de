/*
 * Basic web authentication from a user name and password. GetAuthHeader joins them with a colon,
 * Base64-encodes the UTF-8 bytes and returns them under the Basic scheme. The base class writes
 * that scheme and value to XML. Equals compares only the two credentials, using invariant-culture
 * comparison, and ignores AuthenticationType.
 */
using System;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Obdenix.Designer.Core;
using Obdenix.Designer.Json;

namespace Obdenix.Designer.DataModels
{
    class WebAuthBasicInfo : HeaderBasedWebAuthInfo
    {
        public string UserName { get; set; }

        [JsonConverter(typeof(PasswordJsonConverter))]
        public string Password { get; set; }

        public override bool Equals(object obj)
        {
            var overallResult = true;
            if (obj is WebAuthBasicInfo overalInfo)
            {
                // The is pattern also accepts derived types. A null value on one side equals only
                // null on the other.
                overallResult = overallResult && (UserName == null ? overalInfo.UserName == null : UserName.Equals(overalInfo.UserName, StringComparison.InvariantCulture));
                overallResult = overallResult && (Password == null ? overalInfo.Password == null : Password.Equals(overalInfo.Password, StringComparison.InvariantCulture));
            }
            else
            {
                return false;
            }

            return overallResult;
        }


        protected override object CloneOverride()
        {
            return new WebAuthBasicInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<WebAuthBasicInfo>(c =>
            {
                c.UserName = UserName;
                c.Password = Password;
            }));
        }

        public override AuthenticationHeaderValue GetAuthHeader()
        {
            // Example: user "u" and password "p" give the bytes of "u:p" and the header value
            // "Basic dTpw". Concatenation turns a null part into empty, so a null user and
            // password encode ":".
            var byteArray = Encoding.UTF8.GetBytes(UserName + ":" + Password);
            return new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
        }
    }
}
