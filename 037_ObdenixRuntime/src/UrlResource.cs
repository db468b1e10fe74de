/*
 * Fetches content over HTTP for a resource whose Source is either a path relative to its
 * connection's host or a whole URI. GetContentAsync evaluates script code or parameters found in
 * the path, host and body, builds an HttpClient that matches the connection's authentication kind,
 * sends a request built by CreateRequestAsync and returns the response bytes. GetODataContentAsync
 * does the same for a URL given by the caller, without script evaluation, and wraps the bytes in a
 * stream. Request headers go through AddHeaders, which caches their prepared values, and content
 * headers go through AddContentHeaders. LoadDataFromXml fills Source, method, body and headers
 * from the serialized form.
 */
using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    /// <summary>
    ///   Resource containing data from url
    /// </summary>
    public class UrlResource
        : ReloadableResource
    {
        #region fields

        /// <summary>
        /// Content of the body as a string 
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// Get the headers send to the web request.
        /// </summary>
        public Dictionary<string, string> Headers { get; set; }

        /// <summary>
        /// Get or set the HttpMethod
        /// </summary>
        public HttpMethod HttpMethod { get; set; }

        /// <summary>
        /// Get or set whether or not the resource should throw exceptions on http errors.
        /// </summary>
        public bool ThrowOnHttpError { get; set; } = false;

        /// <summary>
        /// Get or set the timeout of the web request. If set to null the default of the HttpClient will be used.
        /// </summary>
        public TimeSpan? RequestTimeout { get; set; } = null;


        /// <summary>
        ///     Treat the Source (UrlPath) as an URI and not an relative path to the host.
        /// </summary>
        public bool SourceIsAbsolute { get; set; }

        /// <summary>
        ///     Determines if redirection of HTTP requests should be allowed.
        /// </summary>
        public bool AllowAutoRedirect { get; set; } = true;

        /// <summary>
        ///     Gets the character set of the last response.
        /// </summary>
        public string LastResponseCharSet { get; private set; }

        /// <summary>
        ///     Gets the connection of the resource as url resource connection.
        /// </summary>
        public new UrlResourceConnection Connection => (UrlResourceConnection)base.Connection;

        #endregion

        /// <summary>
        /// Holds prepared texts for the header values.
        /// This way, the control characters are removed at the beginning and only have to be evaluated afterwards.
        /// </summary>
        Dictionary<string, PreparedText> PreparedHeaders = new();

        /// <summary>
        /// Passed to ScriptHelper.EvalTextAsync when the host text is evaluated, so the host gets a
        /// key separate from the ID used for the path and from _bodyId used for the body.
        /// </summary>
        public readonly string HostId;
        /// <summary>
        /// Evaluation key for the body text, generated per instance like HostId.
        /// </summary>
        private readonly string _bodyId;


        #region constructor

        /// <summary>
        ///   Create a empty resource.
        /// </summary>
        public UrlResource()
        {
            // Header names are compared case-insensitively, so Content-Type and content-type count
            // as one key.
            Headers = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            // Guid.ToString() gives 36 characters; removing the four hyphens leaves 32 hex digits,
            // and each instance gets its own value.
            HostId = Guid.NewGuid().ToString().Replace("-", string.Empty);
            _bodyId = Guid.NewGuid().ToString().Replace("-", string.Empty);
        }


        /// <summary>
        ///   Create an resource with the relative url path
        /// </summary>
        /// <param name="path"> Url relative to the host. </param>
        public UrlResource(string path)
            : base(path)
        {
            // Same setup as the parameterless constructor; the path reaches Source through the
            // base constructor.
            Headers = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            HostId = Guid.NewGuid().ToString().Replace("-", string.Empty);
            _bodyId = Guid.NewGuid().ToString().Replace("-", string.Empty);
        }

        public UrlResource(string path, string webAuthScheme, string webAuthParameter)
            : this(path)
        { }

        #endregion


        #region public methods

        #region overrides of Resource

        /// <summary>
        /// Get the normalized source
        /// </summary>
        public override string GetNormalizedSource()
        {
            // A host "H" and Source "/p" give "H/p"; with no connection only Source is returned.
            // Neither part is script-evaluated here, and SourceIsAbsolute is not consulted.
            return (Connection?.Host ?? string.Empty) + Source;
        }

        #endregion

        #endregion


        #region protected methods

        /// <summary>
        ///   Load the resource.
        /// </summary>
        protected override async Task<byte[]> GetContentAsync()
        {
            // Connection casts base.Connection, so a connection of another type throws
            // InvalidCastException here, while a missing one gives null and the exception below.
            var urlResConnection = Connection;
            if (urlResConnection == null)
            {
                throw new NullReferenceException("Url resource connection not found");
            }
            // Declared outside the try block so that finally can dispose whichever client a branch
            // created, including when an exception is thrown or null is returned early.
            HttpClient client = null;
            // Set only for token-request authentication; when it is non-null, a 401 or 403
            // response gets one retry with a new token.
            WebAuthTokenRequest tokenRequestAuth = null;
            byte[] contentBytes;

            try
            {
                // we must try to avoid "evalTextAsync" because it has a heavy blocking method deep within.
                string path = Source?.Trim();

                if (!path.IsNullOrEmpty())
                {
                    // Evaluation runs only when code or a parameter is present; plain text passes
                    // through unchanged.
                    if (ScriptHelper.ContainsCode(path) || ScriptHelper.ContainsParameter(path))
                    {
                        path = await ScriptHelper.EvalTextAsync(ID, path);
                    }
                }

                string baseuri = urlResConnection.Host;

                if (!baseuri.IsNullOrEmpty())
                {
                    if (ScriptHelper.ContainsCode(baseuri) || ScriptHelper.ContainsParameter(baseuri))
                    {
                        // The host is evaluated under HostId, not ID, so its key differs from the
                        // path's.
                        baseuri = await ScriptHelper.EvalTextAsync(HostId, baseuri);
                    }
                }

                string body = Body;

                if (!body.IsNullOrEmpty())
                {
                    if (ScriptHelper.ContainsCode(body) || ScriptHelper.ContainsParameter(body))
                    {
                        // The body is evaluated under its own key, _bodyId.
                        body = await ScriptHelper.EvalTextAsync(_bodyId, body);
                    }
                }

                // When SourceIsAbsolute is set, the evaluated path is the whole URI and the host
                // is ignored. Otherwise the two strings are joined with no separator, so one of
                // them must supply the slash: host "H/" and path "a" give "H/a".
                string uri = SourceIsAbsolute ? path : baseuri + path;

                // since the code is written in many places the code is repeated. But not with the intention to increase complexity but to make the code more readable.

                if (urlResConnection.Authentication is WebAuthAbas abasAuthentication)
                {
                    // For WebAuthAbas the client comes ready-made from AuthHelper, using the user
                    // name and password; this method builds no handler for it.
                    client = await AuthHelper.GetAbasAuthenticatedHttpClientAsync(new Uri(uri), abasAuthentication.UserName, abasAuthentication.Password);
                }
                else if (urlResConnection.Authentication is WebAuthOAuth oAuth)
                {
                    // A missing or invalid access token is refreshed first. A null refresh result
                    // ends the load with null content, and no request is sent.
                    if (!oAuth.AccessTokenNotNullAndValid())
                    {
                        var oAuthHelper = new OAuthHelper();

                        var oAuthresult = await oAuthHelper.RefreshOAuthToken(oAuth);

                        if (oAuthresult != null)
                        {
                            // success
                            oAuth.Update(oAuthresult);
                        }
                        else
                        {
                            // error while getting a new access token
                            return null;
                        }
                    }

                    var handler = new HttpClientHandler
                    {
                        AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                        AllowAutoRedirect = AllowAutoRedirect,
                    };

                    // The certificate policy is applied before the handler is wrapped. Disposing
                    // the client later also disposes this handler.
                    urlResConnection.ApplyCertificatePolicy(handler);

                    client = new HttpClient(handler);
                    
                    if(oAuth.ServerInformation.GrantType == 3)
                    {
                        // OAuth 1.0
                        if (uri.Contains("?", StringComparison.Ordinal))
                        {
                            // Uses & when the URI already has a query, so "x?a=1" becomes
                            // "x?a=1&oauth_consumer_key=…&oauth_token=…"; both values are appended
                            // exactly as they are stored.
                            uri = uri + "&oauth_consumer_key=" + oAuth.ServerInformation.ClientId + "&oauth_token=" + oAuth.AccessToken;
                        }
                        else
                        {
                            uri = uri + "?oauth_consumer_key=" + oAuth.ServerInformation.ClientId + "&oauth_token=" + oAuth.AccessToken;
                        }
                    }
                    else
                    {
                        // OAuth 2.0
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(oAuth.TokenType, oAuth.AccessToken);
                    }
                }
                else if (urlResConnection.Authentication is WebAuthTokenRequest tokenRequest)
                {
                    // Kept so the response check below can request a new token and retry.
                    tokenRequestAuth = tokenRequest;
                    // Cookies are turned off here and in the branch without authentication; the
                    // OAuth handler keeps the default cookie setting.
                    var handler = new HttpClientHandler
                    {
                        UseCookies = false,
                        AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                        AllowAutoRedirect = AllowAutoRedirect,
                    };

                    urlResConnection.ApplyCertificatePolicy(handler);

                    client = new HttpClient(handler);
                    // The first request uses GetTokenAsync(false); the retry below calls it with
                    // true.
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(tokenRequest.Scheme, await tokenRequest.GetTokenAsync(false).ConfigureAwait(false));
                }
                else
                {
                    // no web authentication
                    var handler = new HttpClientHandler
                    {
                        UseCookies = false,
                        AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                        AllowAutoRedirect = AllowAutoRedirect,
                    };

                    urlResConnection.ApplyCertificatePolicy(handler);

                    client = new HttpClient(handler);
                    
                    // Header-based authentication reuses the plain handler and only sets the
                    // Authorization header from its scheme and parameter.
                    if (urlResConnection.Authentication is HeaderBasedWebAuth headerBasedAuthentication)
                    {
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(headerBasedAuthentication.Scheme, headerBasedAuthentication.Parameter);
                    }
                }

                // Without a value the HttpClient default timeout applies; the value set here
                // covers both the first send and any retry.
                if(RequestTimeout.HasValue)
                {
                    client.Timeout = RequestTimeout.Value;
                }

                // The request is built only after the client is configured; CreateRequestAsync
                // evaluates headers and attaches a body only for methods that carry one.
                using (HttpRequestMessage httpRequest = await CreateRequestAsync(uri, body).ConfigureAwait(false))
                {
                    HttpResponseMessage response = await client.SendAsync(httpRequest).ConfigureAwait(false);
                    // If the response was not successful (Unauthorized or Forbidden )
                    // it might be because the token expired. A new token will be requested.
                    // If the response is still unsuccessful, the processing is stopped
                    if (tokenRequestAuth != null)
                    {
                        // There is exactly one retry. The first response is disposed and a new
                        // token fetched, then a freshly built request is sent, because HttpClient
                        // rejects sending the same HttpRequestMessage twice. The second response
                        // is used whatever its status.
                        if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
                        {

                            Log.Info($"Token request: the server answered {(int)response.StatusCode}, requesting a new token.");
                            response.Dispose();
                            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(tokenRequestAuth.Scheme, await tokenRequestAuth.GetTokenAsync(true).ConfigureAwait(false));
                            using (HttpRequestMessage newHttpRequest = await CreateRequestAsync(uri, body).ConfigureAwait(false))
                                response = await client.SendAsync(newHttpRequest).ConfigureAwait(false);
                        }
                    }


                    // Taken from the final response, whether it succeeded or not; null when the
                    // response has no Content-Type charset.
                    LastResponseCharSet = response.Content?.Headers?.ContentType?.CharSet;


                    if (response.IsSuccessStatusCode)
                    {
                        contentBytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    }
                    else
                    {
                        // With ThrowOnHttpError the status code and reason phrase go into the
                        // exception; otherwise the body is logged and a failed request yields zero
                        // bytes instead of an exception.
                        if (ThrowOnHttpError)
                        {
                            throw new HttpRequestException($"{response.StatusCode}: {response.ReasonPhrase}", null, response.StatusCode);
                        }
                        else
                        {
                            string responseMessage = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            Log.Error($"Response status: {response.StatusCode}\r\nResponse message: {responseMessage}");
                            contentBytes = Array.Empty<byte>();
                        }
                    }
                }
            }
            finally
            {
                // Runs on every exit path, including the early null return after a failed OAuth
                // refresh.
                client?.Dispose();
            }

            return contentBytes;
        }

        /// <summary>
        ///   Load OData resource.
        /// </summary>
        public async Task<Stream> GetODataContentAsync(string url)
        {
            // The URL is used exactly as given. There is no script evaluation, no joining with the
            // host, no timeout and no redirect setting, and a WebAuthTokenRequest connection falls
            // into the plain branch without an Authorization header.
            var urlResConnection = Connection;
            if (urlResConnection == null)
            {
                throw new NullReferenceException("Url resource connection not found");
            }
            HttpClient client = null;
            byte[] contentBytes;
            try
            {
                // since the code is written in many places the code is repeated. But not with the intention to increase complexity but to make the code more readable.

                if (urlResConnection.Authentication is WebAuthAbas abasAuthentication)
                {
                    client = await AuthHelper.GetAbasAuthenticatedHttpClientAsync(new Uri(url), abasAuthentication.UserName, abasAuthentication.Password);
                }
                else if (urlResConnection.Authentication is WebAuthOAuth oAuth)
                {
                    if (!oAuth.AccessTokenNotNullAndValid())
                    {
                        var oAuthHelper = new OAuthHelper();

                        var oAuthresult = await oAuthHelper.RefreshOAuthToken(oAuth);

                        if (oAuthresult != null)
                        {
                            // success
                            oAuth.Update(oAuthresult);
                        }
                        else
                        {
                            // error while getting a new access token
                            return null;
                        }
                    }

                    // This handler sets only decompression, so redirects and cookies keep the
                    // HttpClientHandler defaults.
                    var handler = new HttpClientHandler
                    {
                        AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
                    };

                    urlResConnection.ApplyCertificatePolicy(handler);

                    client = new HttpClient(handler);

                    if (oAuth.ServerInformation.GrantType == 3)
                    {
                        // OAuth 1.0
                        if (url.Contains("?", StringComparison.Ordinal))
                        {
                            // Same query-string joining as in GetContentAsync, applied to the
                            // caller's URL.
                            url = url + "&oauth_consumer_key=" + oAuth.ServerInformation.ClientId + "&oauth_token=" + oAuth.AccessToken;
                        }
                        else
                        {
                            url = url + "?oauth_consumer_key=" + oAuth.ServerInformation.ClientId + "&oauth_token=" + oAuth.AccessToken;
                        }
                    }
                    else
                    {
                        // OAuth 2.0
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(oAuth.TokenType, oAuth.AccessToken);
                    }
                }
                else
                {
                    // no web authentication
                    var handler = new HttpClientHandler
                    {
                        AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
                    };

                    urlResConnection.ApplyCertificatePolicy(handler);

                    client = new HttpClient(handler);

                    if (urlResConnection.Authentication is HeaderBasedWebAuth headerBasedAuthentication)
                    {
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(headerBasedAuthentication.Scheme, headerBasedAuthentication.Parameter);
                    }
                }

                // Built inline without any body, so only the method and the request headers from
                // AddHeaders are sent, whatever HttpMethod is.
                using (var httpRequest = new HttpRequestMessage())
                {
                    httpRequest.RequestUri = new Uri(url);
                    httpRequest.Method = this.HttpMethod;
                    await this.AddHeaders(httpRequest);

                    HttpResponseMessage response = await client.SendAsync(httpRequest).ConfigureAwait(false);
                    if (response.IsSuccessStatusCode)
                    {
                        contentBytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    }
                    else
                    {
                        var responseMessage = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        Log.Error($"Response status: {response.StatusCode}\r\nResponse message: {responseMessage}");
                        contentBytes = Array.Empty<byte>();
                    }
                }
            }
            finally
            {
                client?.Dispose();
            }

            // The bytes, which are empty after an HTTP error, are wrapped in a new MemoryStream at
            // position 0; a failed OAuth refresh returns null before this point.
            return new MemoryStream(contentBytes);
        }

        /// <summary>
        /// Base data loads first. UrlPath replaces Source only when present and non-empty, so an
        /// empty attribute keeps the Source the base set.
        /// </summary>
        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            string source = element.AttributeValueOrDefault((XName)"UrlPath");
            string method = element.AttributeValueOrDefault((XName)"HttpMethod");

            if (!string.IsNullOrEmpty(source))
                this.Source = source;

            // A missing or empty HttpMethod attribute means GET; any other string becomes new
            // HttpMethod(value) as written.
            this.HttpMethod = !string.IsNullOrEmpty(method) ? new HttpMethod(method) : HttpMethod.Get;

            foreach (XElement childElement in element.Elements())
            {
                // Child names are compared case-sensitively. A repeated Body element overwrites
                // the earlier one, so the last one wins.
                if (childElement.Name.LocalName.Equals("Body", StringComparison.InvariantCulture))
                {
                    this.Body = childElement.Value ?? string.Empty;
                }
                else if (childElement.Name.LocalName.Equals("Headers", StringComparison.InvariantCulture))
                {
                    foreach (XElement headerElement in childElement.Elements())
                    {
                        // Each child of Headers becomes one header named by its local name.
                        // Headers is not cleared first and uses case-insensitive keys, so a
                        // repeated name, even one differing only in case, makes Dictionary.Add
                        // throw ArgumentException.
                        this.Headers.Add(headerElement.Name.LocalName, headerElement.Value ?? string.Empty);
                    }
                }
            }
        }
        #endregion

        # region global methods

        /// <summary>
        ///   Création d'une ressource UrlResource depuis un fragment XML sérialisé par la méthode ToXml d'un source UrlResource.
        /// </summary>
        /// <param name="element"> Fragment XML sérialisé par la méthode ToXml d'un objet UrlResource. </param>
        public static UrlResource FromXml(XElement element)
        {
            // A new instance brings fresh HostId and _bodyId values before the base FromXml fills
            // it from an element expected to be named UrlResource.
            var resource = new UrlResource();
            return FromXml(resource, element, "UrlResource");
        }

        #endregion


        #region private methodes
        private async Task<HttpRequestMessage> CreateRequestAsync(string uri, string body)
        {
            var httpRequest = new HttpRequestMessage();
            httpRequest.RequestUri = new Uri(uri);
            httpRequest.Method = HttpMethod;
            await this.AddHeaders(httpRequest);

            // Only POST, PUT, DELETE and a method whose name is exactly "PATCH" (an ordinal,
            // case-sensitive match) get content. A null body becomes empty StringContent, so
            // content headers can still be attached.
            if (httpRequest.Method == HttpMethod.Post ||
                httpRequest.Method == HttpMethod.Put ||
                httpRequest.Method == HttpMethod.Delete ||
                httpRequest.Method.Method == "PATCH")
            {
                // HttpClient does not like to add body on GET method 
                httpRequest.Content = new StringContent(body ?? string.Empty);
                // Runs after StringContent has set its own default Content-Type, so a configured
                // Content-Type can replace it.
                this.AddContentHeaders(httpRequest.Content);
            }

            return httpRequest;
        }
        
        private async Task AddHeaders(HttpRequestMessage request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            var evaledHeaders = new List<KeyValuePair<string, string>>();
            foreach (KeyValuePair<string, string> header in this.Headers)
            {
                // Any key whose upper-case form contains CONTENT-, such as Content-Type or
                // X-Content-Id, is skipped here and left to AddContentHeaders.
                if (!header.Key.ToUpperInvariant().Contains("CONTENT-"))
                {
                    // A header value is prepared once per key and cached in PreparedHeaders for
                    // the life of the instance; later calls only evaluate the cached preparation.
                    if (!PreparedHeaders.ContainsKey(header.Key))
                    {
                        var preparedText = await ScriptHelper.PrepareEvalTextAsync(header.Value, true);
                        PreparedHeaders.Add(header.Key, preparedText);
                    }

                    var text = await ScriptHelper.EvalPreparedTextAsync(PreparedHeaders[header.Key]);

                    evaledHeaders.Add(new KeyValuePair<string, string>(header.Key, text));
                }
            }

            // All values are evaluated before any is added, so a failed evaluation leaves the
            // request with none of these headers.
            foreach (var header in evaledHeaders)
            {
                // HttpRequestHeaders.Add validates the name and value, so a malformed evaluated
                // value throws here.
                request.Headers.Add(header.Key, header.Value);
            }
        }

        private void AddContentHeaders(HttpContent content)
        {
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            foreach (KeyValuePair<string, string> header in Headers)
            {
                if (header.Key.ToUpperInvariant().Contains("CONTENT-"))
                {
                    // An existing header of the same name, such as the Content-Type set by
                    // StringContent, is removed first so that the configured value replaces it
                    // instead of being added alongside it.
                    if (content.Headers.Contains(header.Key))
                    {
                        content.Headers.Remove(header.Key);
                    }

                    content.Headers.Add(header.Key, header.Value);
                }
            }
        }
        #endregion

    }
}
