/*
 * Describes a resource fetched over HTTP and downloads it. The request URL is the connection's
 * Host followed by UrlPath, each run through ScriptHelper.EvalText. Headers carry an editability
 * flag, and those flagged None are left out of requests and XML. GetStream picks an HttpClient by
 * the connection's authentication kind and sends the configured method and body. It records
 * status, charset and redirect location, turns failures into MessageException and returns the body
 * buffered in memory. GetODataStream authenticates the same way but fetches a caller-given URL.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Extensions;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Json;

namespace Obdenix.Designer.DataModels
{
    internal class UrlResourceInfo : ReloadableResourceInfo
    {
        /// <summary>
        /// Shared by every instance and copied into each resource made by ForAbsoluteUri, marked
        /// fully user-editable; a change here affects resources created afterwards.
        /// </summary>
        public static Dictionary<string, string> DefaultHeaders = new()
        {
            {"User-Agent", "Obdenix"}
        };

        private string _name;
        private string _fileName;
        private ResourceInfoTypes _type;

        [JsonIgnore]
        public override string VisibleName => Name + " (URL)";

        [JsonIgnore]
        public override string VisibleFullPathName => "URL / Resources/" + VisiblePath;

        /// <summary>
        /// Prefers _name when it is set. Otherwise a name is derived from Path on first read and
        /// cached in _fileName, so a later Path change does not alter the returned name.
        /// </summary>
        public override string FileName
        {
            get
            {
                if (_name.IsNotNullOrEmpty())
                {
                    return _name;
                }

                return _fileName ?? (_fileName = UriHelper.GenerateNameFromUri(Path));
            }
        }

        private string _urlPath;
        public string UrlPath
        {
            get => _urlPath;
            set
            {
                // A lone "/" is stored as empty, so Host + UrlPath gains no extra slash. Because
                // Equals is called on the value, null throws.
                SetProperty(value.Equals("/", StringComparison.InvariantCulture) ? string.Empty : value, ref _urlPath);
                FileHelper.GetResourceType(UrlPath);
            }
        }

        public override string Path
        {
            get => base.Path;
            // Leading slashes are removed, so "/img/a.png" is stored as "img/a.png"; a null value
            // throws.
            set => base.Path = value.TrimStart('/');
        }

        private string _body;
        public string Body
        {
            get => _body;
            set => SetProperty(value, ref _body);
        }

        private HttpMethod _httpMethod;
        [JsonConverter(typeof(HttpMethodJsonConverter))]
        public HttpMethod HttpMethod
        {
            get => _httpMethod;
            set => SetProperty(value, ref _httpMethod);
        }

        /// <summary>
        /// Maps each header name to its value and editability flag; the dictionary created by the
        /// constructor ignores case, so "accept" and "Accept" share one entry.
        /// </summary>
        private Dictionary<string, Tuple<string, UserEditableHeader>> _headers;
        public Dictionary<string, Tuple<string, UserEditableHeader>> Headers
        {
            get => _headers;
            set => SetProperty(value, ref _headers);
        }

        /// <summary>
        /// The type comes from FileHelper's reading of UrlPath; when that gives Unknown, the stored
        /// MediaType is used instead.
        /// </summary>
        public override ResourceInfoTypes Type
        {
            get
            {
                var type = FileHelper.GetResourceType(UrlPath);

                type = type switch
                {
                    ResourceInfoTypes.Unknown => MediaType,
                    _ => type,
                };

                return type;
            }
        }

        public ResourceInfoTypes MediaType { get; set; }

        [JsonIgnore]
        public HttpStatusCode? LastResponseStatusCode { get; private set; }

        [JsonIgnore]
        public Uri LastResponseLocation { get; private set; }

        [JsonIgnore]
        public string LastResponseCharSet { get; private set; }

        /// <summary>
        /// Typed view of the base connection; a base connection of any other type reads as null
        /// here.
        /// </summary>
        [JsonIgnore]
        public new UrlResourceConnectionInfo? Connection
        {
            get => base.Connection as UrlResourceConnectionInfo;
            set => base.Connection = value;
        }

        /// <summary>
        /// Used only by the handler GetStream builds when neither header-based nor WebAuthAbasInfo
        /// authentication is set.
        /// </summary>
        [JsonIgnore]
        public bool AllowAutoRedirect { get; set; } = true;

        /// <summary>
        /// Starts as a GET request with an empty case-insensitive header map and a stopped reload
        /// state.
        /// </summary>
        public UrlResourceInfo() : base()
        {
            HttpMethod = HttpMethod.Get;
            Headers = new(StringComparer.InvariantCultureIgnoreCase);
            _type = ResourceInfoTypes.Unknown;
            ReloadState = Common.DataReload.ReloadState.Stopped;
        }

        /// <summary>
        /// The whole address goes into UrlPath, and the connection's Host is blanked. As a result,
        /// GetSourceValue and GetStream, which both prepend Host, use the address as given. A clone
        /// of the passed connection is used, or a new connection when none is passed, and each
        /// default header overwrites any entry with the same key.
        /// </summary>
        public static UrlResourceInfo ForAbsoluteUri(string absoluteUri, UrlResourceConnectionInfo? connection)
        {
            var newResource = new UrlResourceInfo
            {
                UrlPath = absoluteUri ?? string.Empty
            };

            foreach (var theDefaultHeader in DefaultHeaders)
            {
                newResource.Headers[theDefaultHeader.Key] = new Tuple<string, UserEditableHeader>(theDefaultHeader.Value, UserEditableHeader.Full);
            }

            var conClone = (connection?.Clone() as UrlResourceConnectionInfo) ?? new UrlResourceConnectionInfo();
            conClone.Host = string.Empty;
            newResource.Connection = conClone;
            return newResource;
        }

        /// <summary>
        /// Headers are added entry by entry into the clone's own dictionary, so the two resources
        /// don't share one. Add throws if the clone already holds a matching key.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<UrlResourceInfo>(c =>
            {
                c.Body = Body;
                c.HttpMethod = HttpMethod;
                c.UrlPath = UrlPath;

                foreach (var theHeader in Headers)
                {
                    c.Headers.Add(theHeader.Key, new Tuple<string, UserEditableHeader>(theHeader.Value.Item1, theHeader.Value.Item2));
                }
            }));
        }

        protected override object CloneOverride()
        {
            return new UrlResourceInfo();
        }

        /// <summary>
        /// Returns Host + UrlPath without script evaluation; e.g. Host "h/" and UrlPath "p" give
        /// "h/p", and with no connection only UrlPath is returned.
        /// </summary>
        public override string GetSourceValue()
        {
            if (Connection != null)
            {
                return Connection.Host + UrlPath;
            }

            return UrlPath;
        }

        public override void ToXml(XmlTextWriter writer)
        {
            ToXml(writer, () =>
            {
                // Both attributes are written before the Headers element starts, because XmlWriter
                // can't add attributes to an element once child content has been written.
                writer.WriteAttributeString("FileSource", FileSourceType.URL.ToString());
                writer.WriteAttributeString("UrlPath", UrlPath);

                if (Headers != null)
                {
                    writer.WriteStartElement("Headers");
                    foreach (var theValue in Headers)
                    {
                        if (theValue.Value.Item2 != UserEditableHeader.None)
                        {
                            writer.WriteElementString(theValue.Key, theValue.Value.Item1);
                        }
                    }
                    writer.WriteEndElement();
                }

                // Any failure while writing the method, such as a null HttpMethod, is rethrown as
                // a general Exception with a fixed message.
                try
                {
                    writer.WriteElementString("HttpMethod", HttpMethod.Method);
                }
                catch
                {
                    throw new Exception("URL-Resource http-method could not be written to xml");
                }

                if (!string.IsNullOrEmpty(Body))
                {
                    writer.WriteElementString("Body", Body);
                }
            });
        }

        /// <summary>
        /// Writes a complete UrlResource element: its own attributes, then whatever
        /// base.ToXmlElement writes, then headers and a non-empty Body. The final WriteEndElement
        /// closes the element opened here.
        /// </summary>
        public override void ToXmlElement(XmlTextWriter writer)
        {
            writer.WriteStartElement("UrlResource");
            writer.WriteAttributeString("UrlPath", UrlPath);
            writer.WriteAttributeString("HttpMethod", HttpMethod.Method);

            base.ToXmlElement(writer);

            if (Headers != null)
            {
                writer.WriteStartElement("Headers");
                foreach (var theValue in Headers)
                {
                    if (theValue.Value.Item2 != UserEditableHeader.None)
                    {
                        writer.WriteElementString(theValue.Key, theValue.Value.Item1);
                    }
                }
                writer.WriteEndElement();
            }
            if (!string.IsNullOrEmpty(Body))
            {
                writer.WriteElementString("Body", Body);
            }

            writer.WriteEndElement();
        }

        public override async Task<Stream> GetStream(CancellationToken cancellationToken, ConnectionInfo connection = null)
        {
            // A connection is required, either this resource's own or a UrlResourceConnectionInfo
            // passed in; the one passed in takes precedence.
            if (Connection == null
                && !(connection is UrlResourceConnectionInfo))
            {
                throw new ConnectionNotFoundException(typeof(UrlResourceInfo));
            }

            var conInfo = connection as UrlResourceConnectionInfo ?? Connection;

            HttpClient client = null;
            var httpRequest = new HttpRequestMessage();
            try
            {
                // Host and path are evaluated separately and then joined, so script expressions in
                // either are resolved on each request.
                var url = ScriptHelper.EvalText(conInfo.Host) +
                          ScriptHelper.EvalText(UrlPath);
                if (conInfo.Authentication is HeaderBasedWebAuthInfo headerAuth)
                {
                    // Header-based authentication gets a decompressing client with
                    // HttpClientHandler's default cookie and redirect behaviour, so
                    // AllowAutoRedirect has no effect here.
                    client = new HttpClient(new HttpClientHandler
                    {
                        AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
                    });
                    if (conInfo.Authentication is WebAuthOAuthInfo oAuth)
                    {
                        // When AccessTokenNotNullAndValid reports false, a token is fetched
                        // through OAuthHelper and stored on the oAuth object with Update before it
                        // is used.
                        if (!oAuth.AccessTokenNotNullAndValid())
                        {
                            oAuth.Update(await OAuthHelper.GetAccessToken(oAuth).ConfigureAwait(false));
                        }
                        // An OAuth 1 grant (PLAINTEXT signature) sends credentials as query parameters instead of an
                        // Authorization header; '&' or '?' is picked by whether the URL already
                        // has a query.
                        if (oAuth.ServerInformation.GrantType == (int)OAuthServerInformation.GrantTypes.OAuth1)
                        {
                            url = url.Contains("?") ? url + "&" : url + "?";
                            url = url + $"oauth_consumer_key={oAuth.ServerInformation.ClientId}&oauth_token={oAuth.AccessToken}";
                        }
                        else
                        {
                            // Other OAuth grants, like every other header-based kind, send
                            // GetAuthHeader's scheme and parameter as "Scheme Parameter" in the
                            // Authorization header.
                            client.DefaultRequestHeaders.Add("Authorization",  $"{headerAuth.GetAuthHeader().Scheme} {headerAuth.GetAuthHeader().Parameter}");
                        }

                    }
                    else
                    {
                       client.DefaultRequestHeaders.Add("Authorization", $"{headerAuth.GetAuthHeader().Scheme} {headerAuth.GetAuthHeader().Parameter}");    
                    }
                }
                else if (conInfo.Authentication is WebAuthAbasInfo abasAuth)
                {
                    // This client is built by AuthHelper from the full URL and the stored user
                    // name and password.
                    client = await AuthHelper.GetAbasAuthenticatedHttpClientAsync(new Uri(url), abasAuth.UserName, abasAuth.Password)
                        .ConfigureAwait(false);
                }
                else
                {
                    // With no recognised authentication, cookies are off, responses are
                    // decompressed and redirects follow AllowAutoRedirect.
                    var handler = new HttpClientHandler
                    {
                        UseCookies = false,
                        AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                        AllowAutoRedirect = AllowAutoRedirect
                    };

                    client = new HttpClient(handler);
                }

                // A relative or malformed result of the evaluation makes the Uri constructor throw
                // before anything is sent.
                httpRequest.RequestUri = new Uri(url);
                AddHeaders(httpRequest);
                httpRequest.Method = HttpMethod;
                // Only POST, PUT, DELETE and PATCH carry the evaluated Body, so Content-* headers
                // are applied only for these methods.
                if (httpRequest.Method == HttpMethod.Post || httpRequest.Method == HttpMethod.Put ||
                    httpRequest.Method == HttpMethod.Delete || httpRequest.Method.Method == "PATCH")
                {
                    httpRequest.Content = new StringContent(ScriptHelper.EvalText(Body ?? String.Empty));
                    // StringContent sets its own text/plain Content-Type, and AddContentHeaders
                    // removes it first when a Content-Type header is stored.
                    AddContentHeaders(httpRequest.Content);
                }

                using (var response = await client.SendAsync(httpRequest, cancellationToken).ConfigureAwait(false))
                {
                    // Status, charset and location are recorded before the success check, so they
                    // are still available after an error status throws below.
                    LastResponseStatusCode = response.StatusCode;
                    // Quotes around the charset are stripped, so a quoted utf-8 is stored as
                    // utf-8.
                    LastResponseCharSet = response.Content?.Headers?.ContentType?.CharSet?.Trim('"');
                    var partialUri = response.Headers?.Location;
                    // A relative Location is resolved against only the scheme, host and port of
                    // the request URL. For a request to host h on port 8080 with path /a/b, a
                    // Location of "/c" or "c" both give the same host and port with path /c.
                    LastResponseLocation = partialUri != null
                        ? partialUri.IsAbsoluteUri ? partialUri : new Uri(new Uri(new Uri(url).GetLeftPart(UriPartial.Authority)), partialUri) 
                        : null;
                    if (!response.IsSuccessStatusCode)
                    {
                        // 404, 401 and 403 get localized messages. Any other failure is reported
                        // as the status enum's name and reason phrase, e.g. "InternalServerError:
                        // Internal Server Error".
                        switch (response.StatusCode)
                        {
                            case HttpStatusCode.NotFound:
                                throw new MessageException(ResourcesHelper.GetValue("UrlResourceInfo_PageNotFound"));
                            case HttpStatusCode.Unauthorized:
                                throw new MessageException(ResourcesHelper.GetValue("UrlResourceInfo_Unauthorized"));
                            case HttpStatusCode.Forbidden:
                                throw new MessageException(ResourcesHelper.GetValue("UrlResourceInfo_Forbidden"));
                            default:
                                throw new MessageException(response.StatusCode + ": " + response.ReasonPhrase);
                        }
                    }

                    // The body is copied into memory because the response, its stream and the
                    // client are all disposed when this method returns. The copy is rewound to
                    // position 0, and the caller owns it.
                    using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    {
                        var ms = new MemoryStream();
                        await stream.CopyToAsync(ms).ConfigureAwait(false);
                        ms.Position = 0;
                        return ms;
                    }
                }
            }
            finally
            {
                // Runs on every exit path, including exceptions and the early return above.
                client?.Dispose();
                httpRequest?.Dispose();
            }
        }

        /// <summary>
        /// Uses the same connection choice and authentication as GetStream, but takes the URL
        /// exactly as passed, without Host or EvalText. The request keeps HttpRequestMessage's
        /// default GET and sends no body. An error status still returns its body, and no Last*
        /// property is updated. A null url throws at the Uri constructor, or earlier on the OAuth 1
        /// path.
        /// </summary>
        public async Task<Stream> GetODataStream(CancellationToken cancellationToken, ConnectionInfo connection = null, string url = null)
        {
            if (Connection == null
                && !(connection is UrlResourceConnectionInfo))
            {
                throw new ConnectionNotFoundException(typeof(UrlResourceInfo));
            }

            var conInfo = connection as UrlResourceConnectionInfo ?? Connection;

            HttpClient client = null;
            var httpRequest = new HttpRequestMessage();
            try
            {
                if (conInfo.Authentication is HeaderBasedWebAuthInfo headerAuth)
                {
                    client = new HttpClient(new HttpClientHandler
                    {
                        AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
                    });
                    if (conInfo.Authentication is WebAuthOAuthInfo oAuth)
                    {
                        if (!oAuth.AccessTokenNotNullAndValid())
                        {
                            oAuth.Update(await OAuthHelper.GetAccessToken(oAuth).ConfigureAwait(false));
                        }
                        if (oAuth.ServerInformation.GrantType == (int)OAuthServerInformation.GrantTypes.OAuth1)
                        {
                            url = url.Contains("?") ? url + "&" : url + "?";
                            url = url + $"oauth_consumer_key={oAuth.ServerInformation.ClientId}&oauth_token={oAuth.AccessToken}";
                        }
                        else
                        {
                            client.DefaultRequestHeaders.Add("Authorization", $"{headerAuth.GetAuthHeader().Scheme} {headerAuth.GetAuthHeader().Parameter}");
                        }

                    }
                    else
                    {
                        client.DefaultRequestHeaders.Add("Authorization", $"{headerAuth.GetAuthHeader().Scheme} {headerAuth.GetAuthHeader().Parameter}");
                    }
                }
                else if (conInfo.Authentication is WebAuthAbasInfo abasAuth)
                {
                    client = await AuthHelper.GetAbasAuthenticatedHttpClientAsync(new Uri(url), abasAuth.UserName, abasAuth.Password)
                        .ConfigureAwait(false);
                }
                else
                {
                    // Unlike GetStream, this handler keeps the default redirect behaviour and
                    // ignores AllowAutoRedirect.
                    var handler = new HttpClientHandler
                    {
                        UseCookies = false,
                        AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
                    };
                    client = new HttpClient(handler);
                }

                httpRequest.RequestUri = new Uri(url);
                AddHeaders(httpRequest);

                using (var response = await client.SendAsync(httpRequest, cancellationToken).ConfigureAwait(false))
                {
                    using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    {
                        var ms = new MemoryStream();
                        await stream.CopyToAsync(ms).ConfigureAwait(false);
                        ms.Position = 0;
                        return ms;
                    }
                }
            }
            finally
            {
                client?.Dispose();
                httpRequest?.Dispose();
            }
        }

        /// <summary>
        /// Adds every header whose name doesn't contain "CONTENT-", compared case-insensitively,
        /// and isn't flagged None. A value is script-evaluated only when ScriptHelper finds a
        /// parameter in it. Content headers are kept out because HttpRequestMessage.Headers rejects
        /// them; AddContentHeaders sets them on the body instead.
        /// </summary>
        private void AddHeaders(HttpRequestMessage request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            foreach (var header in Headers)
            {
                if (!(header.Key.ToUpperInvariant()).Contains("CONTENT-") 
                    && header.Value.Item2 != UserEditableHeader.None)
                {
                    var headerValue = ScriptHelper.ContainsParameter(header.Value.Item1) ? ScriptHelper.EvalText(header.Value.Item1) : header.Value.Item1;
                    request.Headers.Add(header.Key, headerValue);
                }
            }
        }

        /// <summary>
        /// Sets each stored Content-* header that isn't flagged None on the request body, using its
        /// value as stored without script evaluation. Any existing entry with that name is removed
        /// first, so the stored value replaces a default rather than joining it.
        /// </summary>
        private void AddContentHeaders(HttpContent content)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            foreach (var header in Headers)
            {
                if ((header.Key.ToUpperInvariant()).Contains("CONTENT-") && header.Value.Item2 != UserEditableHeader.None)
                {
                    if (content.Headers.Contains(header.Key))
                    {
                        content.Headers.Remove(header.Key);
                    }
                    content.Headers.Add(header.Key, header.Value.Item1);
                }
            }
        }
    }
}
