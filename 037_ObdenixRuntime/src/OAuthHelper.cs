/*
 * Obtains OAuth access tokens by posting form-encoded requests to the token endpoint held in
 * WorkingSet and parsing the JSON reply into a WebAuthOAuth. RefreshOAuthToken first replaces
 * WorkingSet with the server information of the token it was given and then dispatches on its
 * grant type. The private request methods read client ID, secret, scope and endpoint from that
 * shared state, so it must be set before they run. The refresh token path logs failures and
 * returns null, while the other two throw on an error reply and return an empty WebAuthOAuth when
 * no body arrives.
 */
using Obdenix.Common;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Obdenix.Runtime
{
    public class OAuthHelper
    {
        /// <summary>
        /// Overwritten by each RefreshOAuthToken call and read by the request methods during that
        /// call.
        /// </summary>
        public OAuthServerInformation WorkingSet { get; set; }

        public OAuthHelper()
        {
            this.WorkingSet = new OAuthServerInformation();
        }

        /// <summary>
        /// Grant type 0 refreshes with Basic authentication, and 1 sends the same refresh request
        /// without it. Type 2 requests a fresh token by client credentials and ignores the refresh
        /// token. Any other value is logged and yields null.
        /// </summary>
        public async Task<WebAuthOAuth> RefreshOAuthToken(WebAuthOAuth oAuthInfo)
        {
            this.WorkingSet = oAuthInfo.ServerInformation;

            if (WorkingSet.GrantType == 0)
            {
                return await RefreshAccessToken(oAuthInfo.RefreshToken);
            }
            else if (WorkingSet.GrantType == 1)
            {
                return await this.RefreshPasswortGrant(oAuthInfo.RefreshToken);
            }
            else if (WorkingSet.GrantType == 2)
            {
                return await this.ClientCredentialsGetAccessToken();
            }
            else
            {
                Obdenix.Common.Logging.Log.Error(new Exception("No OAuth Grant Type specified"));
                return null;
            }
        }

        private async Task<WebAuthOAuth> RefreshAccessToken(string refreshToken)
        {
            // Validation problems from GetErrors stop the request before any network call; only
            // the first message is logged.
            var errors = this.WorkingSet.GetErrors();
            if (errors.Count > 0)
            {
                Obdenix.Common.Logging.Log.Error(new Exception(errors[0]));
                return null;
            }

            using (var client = new HttpClient())
            {
                // The client ID and secret are sent both in the Basic header and in the form body.
                string basic = CryptoHelper.StringToBase64(this.WorkingSet.ClientId + ":" + WorkingSet.ClientSecret);
                var data = new System.Collections.Generic.Dictionary<string, string>();
                data.Add("grant_type", "refresh_token");
                data.Add("refresh_token", refreshToken);
                data.Add("client_id", this.WorkingSet.ClientId);
                data.Add("client_secret", this.WorkingSet.ClientSecret);

                HttpRequestMessage request = null;
                HttpResponseMessage response = null;
                string responseContent = null;
                try
                {
                    request = new HttpRequestMessage(HttpMethod.Post, WorkingSet.AccessTokenUriString);
                    request.Headers.Add("Authorization", "Basic " + basic);
                    request.Content = new FormUrlEncodedContent(data);

                    response = await client.SendAsync(request);
                    responseContent = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        // An error reply is logged and gives null, like a network failure.
                        Obdenix.Common.Logging.Log.Error(new Exception($"code: {response.StatusCode}\r\n{responseContent}"));
                        responseContent = null;
                    }
                }
                catch (Exception ex)
                {
                    // Transport exceptions are logged and leave responseContent null, so the
                    // method returns null rather than throwing.
                    Obdenix.Common.Logging.Log.Error(ex);
                }
                finally
                {
                    request?.Dispose();
                    response?.Dispose();
                }

                if (responseContent != null)
                {
                    // Parsing runs after the response is disposed, which works because the body
                    // was already read into a string.
                    OAuthJsonToken token = Newtonsoft.Json.JsonConvert.DeserializeObject<OAuthJsonToken>(responseContent);
                    WebAuthOAuth loginOAuth = new WebAuthOAuth();
                    loginOAuth.FromJsonToken(token);
                    // The token that was sent is kept when the server's reply omits a new
                    // refresh token.
                    if (StringExtensions.IsNullOrEmpty(loginOAuth.RefreshToken) && !StringExtensions.IsNullOrEmpty(refreshToken))
                    {
                        loginOAuth.RefreshToken = refreshToken;
                    }
                    return loginOAuth;
                }
                return null;
            }
        }

        /// <summary>
        /// Sends the same refresh_token form as RefreshAccessToken but without an Authorization
        /// header. There is no catch here, so transport failures and error replies reach the caller
        /// as exceptions after the request and response are disposed.
        /// </summary>
        private async Task<WebAuthOAuth> RefreshPasswortGrant(string refreshToken)
        {
            var errors = this.WorkingSet.GetErrors();
            if (errors.Count > 0)
            {
                Obdenix.Common.Logging.Log.Error(new Exception(errors[0]));
                return null;
            }


            using (var httpClient = new HttpClient())
            {
                Uri uri = new Uri(WorkingSet.AccessTokenUriString);

                var data = new System.Collections.Generic.Dictionary<string, string>();
                data.Add("grant_type", "refresh_token");
                data.Add("client_id", this.WorkingSet.ClientId);
                data.Add("client_secret", this.WorkingSet.ClientSecret);
                data.Add("refresh_token", refreshToken);

                HttpRequestMessage request = null;
                HttpResponseMessage response = null;
                // Starts empty, so a successful reply with an empty body gives a new, empty
                // WebAuthOAuth instead of null.
                string responseString = string.Empty;
                try
                {
                    request = new HttpRequestMessage(HttpMethod.Post, uri);
                    request.Headers.Add("User-Agent", "Obdenix");
                    request.Content = new FormUrlEncodedContent(data);
                    response = await httpClient.SendAsync(request);
                    responseString = await response.Content.ReadAsStringAsync();                    
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception("Server returned with error: " + responseString);
                    }
                }                
                finally
                {
                    request?.Dispose();
                    response?.Dispose();
                }                

                if (!string.IsNullOrEmpty(responseString))
                {
                    OAuthJsonToken token = Newtonsoft.Json.JsonConvert.DeserializeObject<OAuthJsonToken>(responseString);
                    WebAuthOAuth oAuthToken = new WebAuthOAuth();
                    oAuthToken.FromJsonToken(token);

                    // Unlike RefreshAccessToken, the refresh token that was sent is not copied
                    // over when the reply lacks one.
                    return oAuthToken;
                }
                return new WebAuthOAuth();
            }
        }

        /// <summary>
        /// Requests a new token with only the client ID, secret and scope, so no refresh token is
        /// needed. WorkingSet.GetErrors is not consulted on this path.
        /// </summary>
        private async Task<WebAuthOAuth> ClientCredentialsGetAccessToken()
        {
            // compose uri
            var uri = new Uri(WorkingSet.AccessTokenUriString);

            var client = new HttpClient();
            // setup basic authorization
            string basic = "Basic " + CryptoHelper.StringToBase64(this.WorkingSet.ClientId + ":" + this.WorkingSet.ClientSecret);

            HttpRequestMessage request = null;
            HttpResponseMessage response = null;
            string responseString = null;
            try
            {
                // setup request
                request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("Authorization", basic);
                request.Headers.Add("User-Agent", "Obdenix");

                // setup content
                var data = new System.Collections.Generic.Dictionary<string, string>();
                data.Add("grant_type", "client_credentials");
                data.Add("scope", WorkingSet.Scope);
                request.Content = new FormUrlEncodedContent(data);

                // call server
                response = await client.SendAsync(request);

                // The body is read into responseString only on a success status. On an error reply
                // it is read only to become the message of the thrown exception.
                if (response != null && response.IsSuccessStatusCode)
                {
                    // read response
                    responseString = await response.Content.ReadAsStringAsync();
                }
                else if (response != null) {
                    string content = await response.Content.ReadAsStringAsync();
                    throw new Exception("Server returned with error: " + content);
                }
                else 
                {
                    throw new Exception("Server not responding");
                }                    
            }            
            finally
            {
                // Disposal runs whether the call succeeded or threw. responseString already holds
                // the body, so the parsing below still works.
                if (request != null)
                {
                    request.Dispose();
                }
                if (response != null)
                {
                    response.Dispose();
                }
            }

            // fill result to OAuthAccessToken structure
            if (responseString != null)
            {
                OAuthJsonToken token = Newtonsoft.Json.JsonConvert.DeserializeObject<OAuthJsonToken>(responseString);
                WebAuthOAuth oAuthToken = new WebAuthOAuth();
                oAuthToken.FromJsonToken(token);
                return oAuthToken;
            }
            return new WebAuthOAuth();
        }

    }
}
