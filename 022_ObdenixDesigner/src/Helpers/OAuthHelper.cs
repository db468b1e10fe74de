/*
 * Runs the client side of several OAuth flows and turns each server reply into a WebAuthOAuthInfo.
 * GetRequestTokenAsync starts a flow: the browser flows navigate the ChromiumWebBrowser and return
 * null (OAuth 1 also returns a request token), and the password grant fetches a token directly.
 * GetAccessToken picks the exchange or refresh routine from ServerInformation.GrantType, and for
 * authorization codes also from TokenType. All requests are POSTs through the shared
 * HttpClientSingleton; non-success replies become exceptions that carry the server's body. A
 * static preset table supplies ready-made server settings by name.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using Obdenix.Designer.DataModels;
using CefSharp.Wpf;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Network.Http;

namespace Obdenix.Designer.Helpers
{
	/// <summary>
	/// Provides auxiliary functions for using OAuth.
	/// </summary>
	internal static class OAuthHelper
	{
        #region OAuth 1

        /// <summary>
        /// Requests a request token.
        /// </summary>
        /// <param name="serverInformation">The parameters for the server request.</param>
        /// <returns>The request token.</returns>
        private static async Task<WebAuthOAuthInfo> OAuth1Init(OAuthServerInformation serverInformation)
        {
            // PLAINTEXT means the signature is the consumer secret and the token secret joined by
            // '&'; no hashing or nonce is involved, so only version, method, key and signature go
            // into the header.
            string signatureMethod = "PLAINTEXT";
            string version = "1.0";

            // Validates the OAuth 1 settings before InitUriString is parsed or any request is
            // built.
            serverInformation.GetOAuth1Errors();
            
            Uri apiUrl = new Uri(serverInformation.InitUriString);
            // No token exists yet, so the token-secret half after '&' is empty. For example, a
            // client secret "s" gives oauth_signature="s&".
            string authHeader = $"OAuth oauth_version=\"{version}\", oauth_signature_method=\"{signatureMethod}\", oauth_consumer_key=\"{serverInformation.ClientId}\", oauth_signature=\"{serverInformation.ClientSecret}&\"";

            HttpResponseMessage response = null;
            HttpRequestMessage request = null;

            // Out of try-catch for debugging..
            string responseContent = string.Empty;
            bool isSuccess = false;

            try
            {
                request = new HttpRequestMessage(HttpMethod.Post, apiUrl);
                request.Headers.Add("User-Agent", "Obdenix");
                // TryAddWithoutValidation keeps HttpClient from rejecting the hand-built OAuth
                // header, whose comma-separated quoted pairs the typed Authorization parser may
                // not accept.
                request.Headers.TryAddWithoutValidation("Authorization", authHeader);

                // ConfigureAwait(false) lets the rest of the method continue on a thread-pool
                // thread rather than the WPF UI thread.
                response = await HttpClientSingleton.Instance.SendAsync(request).ConfigureAwait(false);

                if (response != null)
                {
                    // The body and status are read here, before the finally block disposes the
                    // response, because the parsing below runs after disposal.
                    responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    isSuccess = response.IsSuccessStatusCode;
                }
                
            }
            finally
            {
                // Request and response are disposed even when sending throws; the shared client
                // itself is never disposed here.
                request?.Dispose();
                response?.Dispose();
            }

            // An empty body yields neither branch and ends in the null return below, whatever the
            // status code.
            if (!string.IsNullOrEmpty(responseContent) && isSuccess)
            {
                // The reply is form-encoded. For example,
                // "oauth_token=abc&oauth_token_secret=xyz&oauth_callback_confirmed=true" gives
                // requestToken "abc" and tokenSecret "xyz". Other keys are ignored, and a repeated
                // key keeps its last value.
                string[] strings = responseContent.Split('&');

                string requestToken = null;
                string tokenSecret = null;

                // Values are taken as sent, without URL decoding.
                foreach (string parameter in strings)
                {
                    string key = parameter.Split('=')[0];
                    string value = parameter.Split('=')[1];

                    if (key == "oauth_token")
                    {
                        requestToken = value;
                    }
                    else if (key == "oauth_token_secret")
                    {
                        tokenSecret = value;
                    }

                }

                // Both parts are needed for the next step. The request token is stored in
                // RefreshToken, and OAuth1GetAccessTokenAsync later reads the token secret back
                // from TokenSecret to sign the exchange.
                if (requestToken != null && tokenSecret != null)
                {
                    return new WebAuthOAuthInfo
                    {
                        ServerInformation = serverInformation,
                        TokenType = "OAuth1 Request Init",
                        RefreshToken = requestToken,
                        TokenSecret = tokenSecret
                    };
                }
                // A success reply lacking either key is treated as a denial, with no server text
                // appended.
                throw new Exception(ResourcesHelper.GetValue("_General_TheRequestTokenRequestHasBeenDeniedByTheServer_ServerMessage"));
            }

            // A failing status with a body reports the server's text after the localized message.
            if (!string.IsNullOrEmpty(responseContent) && !isSuccess)
            {
                throw new Exception(ResourcesHelper.GetValue("_General_TheRequestTokenRequestHasBeenDeniedByTheServer_ServerMessage") + responseContent);
            }

            // Reached only when the body was empty.
            return null;
        }

        #endregion

        /// <summary>
        /// Requests a authorisation token.
        /// </summary>
        /// <param name="wb">The browser control to help the user authorise.</param>
        /// <param name="serverInfo">The corresponding server information.</param>
        /// <returns>Request token.</returns>
        public static async Task<WebAuthOAuthInfo> GetRequestTokenAsync(ChromiumWebBrowser wb, OAuthServerInformation serverInfo)
        {
            // GrantType is stored as a number and cast to the enum. Each browser case falls
            // through to the exception below when no browser is given, and ClientCredentialsGrant
            // has no case here, so it also throws.
            switch ((OAuthServerInformation.GrantTypes)serverInfo.GrantType)
            {
                // Authorization code flow: the user signs in inside the browser, so no token
                // exists yet.
                case OAuthServerInformation.GrantTypes.AuthorizationCodeFlow:
                    if (wb != null)
                    {
                        // Only navigation happens here. The code arrives later through the
                        // redirect and must be handed to GetAccessToken with TokenType
                        // "InitAuthorisation".
                        wb.Load(CreateAuthenticationRequestUri(serverInfo));
                        // Null signals that the result will come from the browser, not from this
                        // call.
                        return null;
                    }
                    break;
                case OAuthServerInformation.GrantTypes.ImplicitGrant:
                    if (wb != null)
                    {
                        // The implicit flow puts the access token directly into the redirect, so
                        // GetAccessToken later returns such a token unchanged.
                        wb.Load(CreateImplicitRequestUri(serverInfo));
                        return null;
                    }
                    break;
                case OAuthServerInformation.GrantTypes.PasswordGrant:
                    // The password grant needs no browser and returns a real token, even when wb
                    // is null.
                    return await GetPasswordGrant(serverInfo).ConfigureAwait(false);
                case OAuthServerInformation.GrantTypes.OAuth1:
                    if (wb != null)
                    {
                        // OAuth 1 has three legs. The request token must exist before the user can
                        // be sent to the authorization page, because it goes into that page's URL.
                        WebAuthOAuthInfo requestToken = await OAuth1Init(serverInfo).ConfigureAwait(false);
                        // The request token is passed as oauth_token so the authorization page can
                        // tie the user's approval to it; the callback is the same fixed redirect
                        // the OAuth 2 flows use.
                        string url = $"{serverInfo.AuthUriString}?oauth_token={requestToken.RefreshToken}&oauth_callback=https://www.oauth-callback.example/oauth2-callback/";
                        wb.Load(url);
                        // The returned object keeps TokenSecret, which the final exchange needs
                        // for its signature.
                        return requestToken;
                    }
                    break;
            }
            // Raised for an unknown grant type, for browser flows without a browser, and for grant
            // types this method does not start.
            throw new Exception(ResourcesHelper.GetValue("_General_NoFittingGrantTypeWasSpecified_"));
        }

        /// <summary>
        /// Sends the user's name and password together with the client credentials in one
        /// form-encoded POST to AccessTokenUriString. On success it builds a token from the JSON
        /// reply; otherwise it throws a MessageException with the server's body, or a plain
        /// Exception when no response object exists.
        /// </summary>
        private static async Task<WebAuthOAuthInfo> GetPasswordGrant(OAuthServerInformation serverInfo)
        {
            // Check if necessary data is missing.
            serverInfo.GetPasswordErrors();

            HttpClient httpClient = HttpClientSingleton.Instance;

            Uri uri = new Uri(serverInfo.AccessTokenUriString);

            // All five values go in the body; this flow sends no Basic header.
            Dictionary<string, string> content = new Dictionary<string, string>
            {
                { "grant_type", "password"},
                { "client_id", serverInfo.ClientId},
                { "client_secret", serverInfo.ClientSecret},
                { "username", serverInfo.UserName},
                { "password", serverInfo.Password},
            };

            HttpRequestMessage request = null;
            HttpResponseMessage response = null;

            try
            {
                request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("User-Agent", "Obdenix");
                // FormUrlEncodedContent percent-encodes each value and sets the form content type,
                // so passwords with '&' or '=' survive intact.
                request.Content = new FormUrlEncodedContent(content);

                response = await httpClient.SendAsync(request).ConfigureAwait(false);
                // Only a success status is parsed as a token; anything else falls to the error
                // branches.
                if (response != null && response.IsSuccessStatusCode)
                {
                    OAuthJsonToken tokenReply = JsonConvert.DeserializeObject<OAuthJsonToken>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));

                    WebAuthOAuthInfo oauthToken = new WebAuthOAuthInfo
                    {
                        ServerInformation = serverInfo
                    };
                    // FromJsonToken fills the token fields; ServerInformation is set first so the
                    // token can be refreshed later through GetAccessToken.
                    oauthToken.FromJsonToken(tokenReply);

                    return oauthToken;
                }

                // The error body is read inside the try, before the finally disposes the response.
                if (response != null)
                {
                    string response1 = ResourcesHelper.GetValue("_General_AnErrorOccurredWhenRequestingTheToken_TheServerRespondedWith");
                    string response2 = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // MessageException is used only in this method; the other flows throw plain
                    // Exception.
                    throw new MessageException(response1 + response2);
                }

                // Reached only when SendAsync completed with a null response.
                throw new Exception(ResourcesHelper.GetValue("OAuthHelper_NoResponseWasReceivedFromTheServerWhenTheRequestTokenWasRequ"));
            }
            finally
            {
                // Runs after the return or the throw above, so the token is built before disposal.
                request?.Dispose();
                response?.Dispose();
            }
        }

        /// <summary>
        /// Refreshes an access token.
        /// </summary>
        /// <param name="refToken">The old authorisation token.</param>
        /// <returns>New authorization token.</returns>
        public static async Task<WebAuthOAuthInfo> GetAccessToken(WebAuthOAuthInfo refToken)
        {
            // Any grant type stored on the token's server information is handled here, including
            // ClientCredentialsGrant, which GetRequestTokenAsync does not start.
            switch ((OAuthServerInformation.GrantTypes)refToken.ServerInformation.GrantType)
            {
                case OAuthServerInformation.GrantTypes.AuthorizationCodeFlow:
                    // TokenType "InitAuthorisation" marks a token whose RefreshToken field still
                    // holds the authorization code from the redirect, not a real refresh token.
                    if (refToken.TokenType == "InitAuthorisation")
                    {
                        return await GetFirstAccessToken(refToken.RefreshToken, refToken.ServerInformation).ConfigureAwait(false);
                    }
                    // Any other TokenType is treated as an already issued token, so its
                    // RefreshToken is used for a refresh.
                    return await RefreshAccessToken(refToken.RefreshToken, refToken.ServerInformation).ConfigureAwait(false);
                case OAuthServerInformation.GrantTypes.PasswordGrant:
                    // The password grant refreshes with its refresh token; the password is not
                    // sent again.
                    return await RefreshPasswordGrant(refToken.RefreshToken, refToken.ServerInformation).ConfigureAwait(false);
                case OAuthServerInformation.GrantTypes.OAuth1:
                    // For OAuth 1 the request token and verifier are parsed out of RefreshToken
                    // inside the called method.
                    return await OAuth1GetAccessTokenAsync(refToken).ConfigureAwait(false);
                case OAuthServerInformation.GrantTypes.ClientCredentialsGrant:
                    return await ClientCredentialsGetAccessToken(refToken).ConfigureAwait(false);
                case OAuthServerInformation.GrantTypes.ImplicitGrant:
                    // Implicit grants have no refresh step, so the same object is returned without
                    // any request.
                    return refToken;
                default:
                    // Reached for grant type numbers outside the handled cases.
                    throw new Exception(ResourcesHelper.GetValue("_General_NoFittingGrantTypeWasSpecified_"));
            }
        }

        /// <summary>
        /// Calls the refresh token from the URL.
        /// </summary>
        /// <param name="initAuthorisationToken">The refresh token.</param>
        /// <param name="serverInfo">The corresponding server information.</param>
        /// <returns>Authorization token.</returns>
        private static async Task<WebAuthOAuthInfo> GetFirstAccessToken(
            string initAuthorisationToken, OAuthServerInformation serverInfo)
        {
            // A null code is rejected early; an empty string passes and is sent to the server as
            // is.
            if (initAuthorisationToken == null)
            {
                throw new Exception(ResourcesHelper.GetValue("OAuthHelper_TheAuthorisationTokenIsMissing_"));
            }

            // Validation runs before AccessTokenUriString is parsed.
            GetErrors(serverInfo);
            // The code may arrive percent-encoded from the redirect URL. Decoding it first keeps
            // FormUrlEncodedContent from encoding it twice: "ab%2Fcd" becomes "ab/cd" and is sent
            // once more as "ab%2Fcd" instead of "ab%252Fcd".
            initAuthorisationToken = HttpUtility.UrlDecode(initAuthorisationToken);

            HttpClient httpClient = HttpClientSingleton.Instance;

            var uri = new Uri(serverInfo.AccessTokenUriString);

            // Builds the value for the HTTP Basic header from "ClientId:ClientSecret".
            string b64 = CryptoHelper.StringToBase64(serverInfo.ClientId + ":" + serverInfo.ClientSecret);

            Dictionary<string, string> content = new Dictionary<string, string>();
            // The client credentials go both in the Basic header and in the body, so servers that
            // read either form can accept the request.
            content.Add("code", initAuthorisationToken);
            content.Add("grant_type", "authorization_code");
            // The redirect_uri must match the one used in CreateAuthenticationRequestUri, or the
            // server can refuse the code.
            content.Add("redirect_uri", "https://www.oauth-callback.example/oauth2-callback/");
            content.Add("client_id", serverInfo.ClientId);
            content.Add("client_secret", serverInfo.ClientSecret);

            HttpRequestMessage request = null;
            HttpResponseMessage response = null;

            OAuthJsonToken tokenReply;
            try
            {
                request = new HttpRequestMessage(HttpMethod.Post, uri);
                // Headers.Add validates the value; "Basic " followed by the encoded credentials is
                // a well-formed scheme value, so the strict method is enough here.
                request.Headers.Add("Authorization", "Basic " + b64);
                request.Headers.Add("User-Agent", "Obdenix");
                request.Content = new FormUrlEncodedContent(content);

                response = await httpClient.SendAsync(request).ConfigureAwait(false);
                // tokenReply is assigned only on success; both other branches throw, which keeps
                // it definitely assigned after the try.
                if (response != null && response.IsSuccessStatusCode)
                {
                    tokenReply = JsonConvert.DeserializeObject<OAuthJsonToken>(
                        await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                }
                else if (response != null)
                {
                    string response1 = ResourcesHelper.GetValue("_General_AnErrorOccurredWhenRequestingTheToken_TheServerRespondedWith");
                    // The status code is placed between the localized message and the server body,
                    // for example "code: BadRequest" and a line break.
                    string response2 = $"code: {response.StatusCode}\r\n";
                    string response3 = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    throw new Exception(response1 + response2 + response3);
                }
                else
                {
                    throw new Exception(ResourcesHelper.GetValue(
                        "_General_NoResponseWasReceivedFromTheServerWhenTheAccessTokenWasReque"));
                }
            }
            finally
            {
                request?.Dispose();
                response?.Dispose();
            }

            // JsonConvert returns null for an empty body or a literal "null". In that case an
            // empty WebAuthOAuthInfo without ServerInformation is returned.
            if (tokenReply != null)
            {
                WebAuthOAuthInfo tok = new WebAuthOAuthInfo
                {
                    ServerInformation = serverInfo
                };
                tok.FromJsonToken(tokenReply);
                return tok;
            }
            // This empty result has no ServerInformation, so GetAccessToken cannot dispatch on it
            // later.
            return new WebAuthOAuthInfo();
        }

        /// <summary>
        /// Refreshes the access token.
        /// </summary>
        /// <param name="refreshToken">Refresh token</param>
        /// <param name="serverInfo">The corresponding server information.</param>
        /// <returns>New authorisation token.</returns>
        private static async Task<WebAuthOAuthInfo> RefreshAccessToken(string refreshToken, OAuthServerInformation serverInfo)
        {
            // A null refresh token cannot be exchanged; the check runs before any network use.
            if (refreshToken == null)
            {
                throw new Exception(ResourcesHelper.GetValue("OAuthHelper_TheRefreshTokenIsMissing_"));
            }

            // Validation runs before AccessTokenUriString is parsed.
            GetErrors(serverInfo);

            HttpClient httpClient = HttpClientSingleton.Instance;

            var uri = new Uri(serverInfo.AccessTokenUriString);

            string b64 = CryptoHelper.StringToBase64(serverInfo.ClientId + ":" + serverInfo.ClientSecret);

            Dictionary<string, string> content = new Dictionary<string, string>();
            // The body carries the refresh grant; client credentials are sent again here and in
            // the Basic header below.
            content.Add("grant_type", "refresh_token");
            content.Add("refresh_token", refreshToken);
            content.Add("client_id", serverInfo.ClientId);
            content.Add("client_secret", serverInfo.ClientSecret);

            HttpRequestMessage request = null;
            HttpResponseMessage response = null;

            OAuthJsonToken tokenReply;
            try
            {
                request = new HttpRequestMessage(HttpMethod.Post, uri);
                // Same Basic header as the first exchange, built from ClientId and ClientSecret.
                request.Headers.Add("Authorization", "Basic " + b64);
                request.Headers.Add("User-Agent", "Obdenix");
                request.Content = new FormUrlEncodedContent(content);

                response = await httpClient.SendAsync(request).ConfigureAwait(false);
                // As in the other flows, a failed status code raises an exception carrying the
                // server's reply.
                if (response != null && response.IsSuccessStatusCode)
                {
                    tokenReply = JsonConvert.DeserializeObject<OAuthJsonToken>(
                        await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                }
                else if (response != null)
                {
                    string response1 = ResourcesHelper.GetValue("_General_AnErrorOccurredWhenRequestingTheToken_TheServerRespondedWith");
                    string response2 = $"code: {response.StatusCode}\r\n";
                    string response3 = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    throw new Exception(response1 + response2 + response3);
                }
                else
                {
                    throw new Exception(ResourcesHelper.GetValue(
                        "_General_NoResponseWasReceivedFromTheServerWhenTheAccessTokenWasReque"));
                }
            }
            finally
            {
                request?.Dispose();
                response?.Dispose();
            }

            // A null deserialization skips the refresh-token carry-over and falls through to the
            // empty result.
            if (tokenReply != null)
            {
                WebAuthOAuthInfo tok = new WebAuthOAuthInfo();
                tok.ServerInformation = serverInfo;
                tok.FromJsonToken(tokenReply);
                // Servers may omit a new refresh token on refresh; the old one is kept so the next
                // refresh still works. A new refresh token sent by the server is kept.
                if (string.IsNullOrEmpty(tok.RefreshToken) && !string.IsNullOrEmpty(refreshToken))
                {
                    tok.RefreshToken = refreshToken;
                }

                return tok;
            }

            // Empty result without ServerInformation, as in GetFirstAccessToken.
            return new WebAuthOAuthInfo();
        }

        /// <summary>
        /// Refreshes the access token.
        /// </summary>
        /// <param name="refreshToken">Refresh token</param>
        /// <param name="serverInfo">The corresponding server information.</param>
        /// <returns>New authorisation token.</returns>
        private static async Task<WebAuthOAuthInfo> RefreshPasswordGrant(string refreshToken, OAuthServerInformation serverInfo)
        {
            // Check if necessary data is missing.
            serverInfo.GetPasswordErrors();

            // Validation is the same as for the initial password grant, although only the refresh
            // token and client credentials are sent.
            Uri uri = new Uri(serverInfo.AccessTokenUriString);

            // Unlike RefreshAccessToken, there is no Basic header; the client credentials are sent
            // in the body only.
            Dictionary<string, string> content = new Dictionary<string, string>
            {
                { "grant_type", "refresh_token"},
                { "client_id", serverInfo.ClientId},
                { "client_secret", serverInfo.ClientSecret},
                { "refresh_token", refreshToken},
            };

            HttpRequestMessage request = null;
            HttpResponseMessage response = null;

            OAuthJsonToken tokenReply;
            try
            {
                // The request carries only a User-Agent header besides the form body.
                request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("User-Agent", "Obdenix");
                request.Content = new FormUrlEncodedContent(content);

                response = await HttpClientSingleton.Instance.SendAsync(request).ConfigureAwait(false);
                if (response != null && response.IsSuccessStatusCode)
                {
                    tokenReply = JsonConvert.DeserializeObject<OAuthJsonToken>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                }
                else if (response != null)
                {
                    string response1 = ResourcesHelper.GetValue("_General_AnErrorOccurredWhenRequestingTheToken_TheServerRespondedWith");
                    string response2 = $"code: {response.StatusCode}\r\n";
                    string response3 = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    throw new Exception(response1 + response2 + response3);
                }
                else
                {
                    throw new Exception(ResourcesHelper.GetValue("_General_NoResponseWasReceivedFromTheServerWhenTheAccessTokenWasReque"));
                }
            }
            finally
            {
                request?.Dispose();
                response?.Dispose();
            }

            // When parsing yields null, the empty result below is returned.
            if (tokenReply != null)
            {
                WebAuthOAuthInfo oauthToken = new WebAuthOAuthInfo();
                // ServerInformation is assigned after FromJsonToken here, while the other flows
                // set it first. Unlike RefreshAccessToken, a missing refresh token in the reply is
                // not replaced by the old one.
                oauthToken.FromJsonToken(tokenReply);
                oauthToken.ServerInformation = serverInfo;
                return oauthToken;
            }

            // Empty result without ServerInformation.
            return new WebAuthOAuthInfo();
        }

        #region OAuth1

        /// <summary>
        /// Refreshes the access token.
        /// </summary>
        /// <param name="oauthToken">Refresh token.</param>
        /// <returns>New access token.</returns>
        private static async Task<WebAuthOAuthInfo> OAuth1GetAccessTokenAsync(WebAuthOAuthInfo oauthToken)
        {
            // Validates the OAuth 1 settings before any request is built.
            oauthToken.ServerInformation.GetOAuth1Errors();

            HttpClient httpClient = HttpClientSingleton.Instance;

            Uri uri = new Uri(oauthToken.ServerInformation.AccessTokenUriString);

            string requestToken = null;
            string verifier = null;

            // RefreshToken is expected to hold a query-style string, such as
            // "oauth_token=abc&oauth_verifier=v1", and not just the bare request token. That
            // example gives requestToken "abc" and verifier "v1".
            string[] keyVals = oauthToken.RefreshToken.Split('&');

            foreach (string keyVal in keyVals)
            {
                // Pieces without '=' are skipped, so a bare value adds nothing. If no oauth_token
                // key is found, requestToken stays null and the header carries an empty token.
                if (keyVal.Contains("="))
                {
                    string[] vals = keyVal.Split('=');
                    string key = vals[0];
                    string val = vals[1];

                    if (key == "oauth_token")
                    {
                        requestToken = val;
                    }
                    else if (key == "oauth_verifier")
                    {
                        verifier = val;
                    }
                }
            }

            // This header names the request token, which the server approved during the browser
            // step, in place of the consumer-only header used by OAuth1Init.
            string authHeader =
                $"OAuth oauth_consumer_key=\"{oauthToken.ServerInformation.ClientId}\", oauth_token=\"{requestToken}\", " +
                $"oauth_signature_method=\"PLAINTEXT\"";

            // The verifier is added only when one was parsed.
            if (verifier != null)
            {
                authHeader += $", oauth_verifier=\"{verifier}\"";
            }
            // The PLAINTEXT signature now includes the token secret from OAuth1Init. For example,
            // client secret "s" and token secret "xyz" give "s&xyz".
            authHeader += $", oauth_signature=\"{oauthToken.ServerInformation.ClientSecret}&{oauthToken.TokenSecret}\"";



            HttpResponseMessage response = null;
            HttpRequestMessage request = null;

            // Out of try-catch to see result in debug..
            string responseContent;

            try
            {
                request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("User-Agent", "Obdenix");
                request.Headers.TryAddWithoutValidation("Authorization", authHeader);

                response = await httpClient.SendAsync(request).ConfigureAwait(false);

                // Only a success status stores the body; both other branches throw, so
                // responseContent is assigned whenever code after the try runs.
                if (response != null && response.IsSuccessStatusCode)
                {
                    responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
                else if (response != null)
                {
                    string response1 =
                        ResourcesHelper.GetValue(
                            "_General_AnErrorOccurredWhenRequestingTheToken_TheServerRespondedWith");
                    string response2 = $"code: {response.StatusCode}\r\n";
                    string response3 = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    throw new Exception(response1 + response2 + response3);
                }
                else
                {
                    throw new Exception(
                        ResourcesHelper.GetValue(
                            "_General_NoResponseWasReceivedFromTheServerWhenTheAccessTokenWasReque"));
                }
            }
            finally
            {
                request?.Dispose();
                response?.Dispose();
            }

            // ReadAsStringAsync returns an empty string rather than null for an empty body, so
            // this branch runs then too and yields a token with no access token.
            if (responseContent != null)
            {
                // The new token keeps ServerInformation so GetAccessToken can dispatch on it
                // later. TokenType "OAuth" differs from the "OAuth1 Request Init" marker that
                // OAuth1Init sets.
                WebAuthOAuthInfo newToken = new WebAuthOAuthInfo
                {
                    TokenType = "OAuth",
                    ServerInformation = oauthToken.ServerInformation
                };



                // The reply uses the same form encoding as the request token reply. Here
                // oauth_token becomes the access token and oauth_token_secret the secret that
                // signs later API calls.
                string[] keyValues = responseContent.Split('&');

                foreach (string keyVal in keyValues)
                {
                    if (keyVal.Contains("="))
                    {
                        string[] vals = keyVal.Split('=');
                        string key = vals[0];
                        string val = vals[1];

                        if (key == "oauth_token")
                        {
                            newToken.AccessToken = val;
                        }
                        else if (key == "oauth_token_secret")
                        {
                            newToken.TokenSecret = val;
                        }
                    }
                }

                

                return newToken;
            }

            // Empty result without ServerInformation.
            return new WebAuthOAuthInfo();
        }
        #endregion

        /// <summary>
        /// Gets a new access token from the OAuth2 Client Credential Grant.
        /// </summary>
        private static async Task<WebAuthOAuthInfo> ClientCredentialsGetAccessToken(WebAuthOAuthInfo oAuthInfo)
        {

            // No validation method is called for this flow before AccessTokenUriString is parsed.
            Uri uriWithDomain = new Uri(oAuthInfo.ServerInformation.AccessTokenUriString);

            // The client credentials are the only credentials in this flow and travel only in the
            // Basic header.
            string credentialsTogether = CryptoHelper.StringToBase64(
                oAuthInfo.ServerInformation.ClientId + ":" + oAuthInfo.ServerInformation.ClientSecret);

            string authHeader = "Basic " + credentialsTogether;

            HttpResponseMessage response = null;
            HttpRequestMessage request = null;
            OAuthJsonToken tokenReply;

            try
            {
                request = new HttpRequestMessage(HttpMethod.Post, uriWithDomain);
                request.Headers.Add("Authorization", authHeader);
                request.Headers.Add("User-Agent", "Obdenix");

                // The body holds just the grant type and the configured scope; no user or refresh
                // token is involved.
                Dictionary<string, string> content = new Dictionary<string, string>
                {
                    {"grant_type", "client_credentials"},
                    {"scope", oAuthInfo.ServerInformation.Scope}
                };

                request.Content = new FormUrlEncodedContent(content);

                response = await HttpClientSingleton.Instance.SendAsync(request).ConfigureAwait(false);
                // Only a success status is parsed; both other branches throw.
                if (response != null && response.IsSuccessStatusCode)
                {
                    string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    tokenReply = JsonConvert.DeserializeObject<OAuthJsonToken>(responseContent);
                }
                else if (response != null)
                {
                    string response1 = ResourcesHelper.GetValue("_General_AnErrorOccurredWhenRequestingTheToken_TheServerRespondedWith");
                    string response2 = $"code: {response.StatusCode}\r\n";
                    string response3 = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    throw new Exception(response1 + response2 + response3);
                }
                else
                {
                    throw new Exception(ResourcesHelper.GetValue(
                        "_General_NoResponseWasReceivedFromTheServerWhenTheAccessTokenWasReque"));
                }
            }
            finally
            {
                request?.Dispose();
                response?.Dispose();
            }

            // A null deserialisation result yields an empty token; ServerInformation is set so the
            // token can be renewed later.
            WebAuthOAuthInfo token = new WebAuthOAuthInfo
            {
                ServerInformation = oAuthInfo.ServerInformation
            };

            // ServerInformation is already set above, so even an empty token stays renewable;
            // FromJsonToken runs only on a non-null reply.
            if (tokenReply != null)
            {
                token.FromJsonToken(tokenReply);
            }

            return token;
        }

        /// <summary>
        /// Creates the URI with the given OAuth servers so the browser can connect properly.
        /// </summary>
        /// <param name="serverInfo">The corresponding server information.</param>
        /// <returns>The constructed URI.</returns>
        private static string CreateAuthenticationRequestUri(OAuthServerInformation serverInfo)
        {
            // response_type "code" asks the server to redirect back with an authorization code
            // that GetFirstAccessToken later exchanges.
            string response_type = "code";

            GetErrors(serverInfo);

            // Create request url
            string requestUrl = $"{serverInfo.AuthUriString}?response_type={response_type}&client_id={serverInfo.ClientId}&scope={serverInfo.Scope}&redirect_uri={"https://www.oauth-callback.example/oauth2-callback/"}";

            // access_type is appended only when configured, so servers that do not know the
            // parameter never receive it.
            if (!string.IsNullOrEmpty(serverInfo.AccessType))
            {
                requestUrl += "&access_type=" + serverInfo.AccessType;            
            }

            return requestUrl;
        }

        /// <summary>
        /// Creates the URI with the given OAuth servers so the browser can connect properly.
        /// </summary>
        /// <param name="serverInfo">The corresponding server information.</param>
        /// <returns>The constructed URI.</returns>
        private static string CreateImplicitRequestUri(OAuthServerInformation serverInfo)
        {
            // response_type "token" asks the server to put the access token itself into the
            // redirect.
            string response_type = "token";

            GetErrors(serverInfo);

            // Chooses the separator so an AuthUriString that already has a query keeps it. A base
            // ending in "auth?x=1" gets "&response_type=…", and one ending in "auth" gets
            // "?response_type=…".
            string suffix = serverInfo.AuthUriString.Contains('?') ? "&" : "?";
            // Create request url
            return $"{serverInfo.AuthUriString}{suffix}response_type={response_type}&client_id={serverInfo.ClientId}&scope={serverInfo.Scope}&redirect_uri={"https://www.oauth-callback.example/oauth2-callback/"}";
        }

        /// <summary>
        /// Checks whether the ServerInformation object contains all of the necessary minimal information.
        /// </summary>
        /// <param name="serverInfo">The corresponding server information.</param>
        public static void GetErrors(OAuthServerInformation serverInfo)
        {
           // Delegates to the server information's own check; callers use this before building a
           // URI or request.
           serverInfo.GetErrors();
        }


        #region Presets

        /// <summary>
        /// Preset server settings keyed by display name. Entries use different constructor
        /// overloads, so the position of each argument depends on the overload. Empty strings leave
        /// values such as scope or credentials for the user to fill in.
        /// </summary>
        private static readonly Dictionary<string, OAuthServerInformation> _presets = new Dictionary<string, OAuthServerInformation>
        {
            {"Spotify API", new OAuthServerInformation(
                "Spotify API",
                "https://accounts.spotify.com/authorize",
                "https://accounts.spotify.com/api/token",
                OAuthServerInformation.GrantTypes.AuthorizationCodeFlow,
                ""//Some Scope
                ) },

            {"Slack API", new OAuthServerInformation(
                "Slack API",
                "https://slack.com/oauth/authorize",
                "https://slack.com/api/oauth.access",
                OAuthServerInformation.GrantTypes.AuthorizationCodeFlow,
                ""//Some Scope
                ) },
            {"Tesla API", new OAuthServerInformation(
                "Tesla API",
                "https://owner-api.teslamotors.com//oauth/token",
                "",
                "TESLA_CLIENT_ID_PLACEHOLDER", //clientId
                "TESLA_CLIENT_SECRET_PLACEHOLDER", //clientSecret
                OAuthServerInformation.GrantTypes.PasswordGrant
            ) },
            {"Trello API", new OAuthServerInformation(
                "Trello API",
                "https://trello.com/1/OAuthGetRequestToken",
                "https://trello.com/1/OAuthAuthorizeToken",
                "https://trello.com/1/OAuthGetAccessToken",
                "",
                "",
                "",//Some Scope
                OAuthServerInformation.GrantTypes.OAuth1
                ) },
            {"FORCE Bridge", new OAuthServerInformation(
                "FORCE Bridge",
                "http[s]://$HOST:$PORT/ffwebservices/oauth/token",
                "read",
                "",
                "",
                OAuthServerInformation.GrantTypes.ClientCredentialsGrant
                ) },
        };

        /// <summary>
        /// Returns the preset keys in dictionary enumeration order, as a new list the caller may
        /// change.
        /// </summary>
        public static List<string> GetPresetNames()
        {
            var names = new List<string>();
            foreach (var preset in _presets)
            {
                names.Add(preset.Key);
            }
            return names;
        }

        public static OAuthServerInformation GetPresetFromName(string name)
        {
            // Throws KeyNotFoundException for an unknown name and ArgumentNullException for null.
            // The stored preset object is returned, not a new one.
            return _presets[name];
        }

        public static Dictionary<string, OAuthServerInformation> GetCleanPresets()
        {
            // The copy is a separate dictionary, so adding or removing entries does not affect the
            // preset table.
            return new Dictionary<string, OAuthServerInformation>(_presets);
        }
        #endregion
    }
}
