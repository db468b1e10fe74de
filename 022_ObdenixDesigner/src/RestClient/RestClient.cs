/*
 * Sends HTTP requests to the service at ApiUrl and turns the replies into booleans, strings, typed
 * objects or exceptions. Most calls add a Basic Authorization header only when both username and
 * password are non-blank, build the URL, send, and then check the status: success first, then 401,
 * then a 500 with a body, then a fallback error. The generic calls deserialize the body into T
 * with Json.NET and copy the HTTP status into a StatusCode property by reflection. PostFileAsync
 * alone uses HttpWebRequest and writes its multipart body by hand from a file it reads through
 * WebRequest.
 */
using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Core;
using Obdenix.Designer.Extensions;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Designer.RestClient
{
    /// <summary>
    /// Thin HTTP wrapper: every call builds its own ObdenixHttpClient, disposed when the call
    /// ends, and appends the endpoint to ApiUrl with a slash.
    /// </summary>
    public class RestClient
    {
        /// <summary>
        /// Read inside each call, so a change affects only later calls. Each call puts '/' after
        /// it, so a value that already ends in '/' yields '//' before the endpoint.
        /// </summary>
        public string ApiUrl { get; set; }

        /// <summary>
        /// Passed to every ObdenixHttpClient this class creates. PostFileAsync builds an
        /// HttpWebRequest instead and does not use it.
        /// </summary>
        public bool AddProxyAuthorizationHeader { get; set; }

        /// <summary>
        /// Passed along with AddProxyAuthorizationHeader to each ObdenixHttpClient. The shorter
        /// constructors set it to true.
        /// </summary>
        public bool AddUserAgentHeader { get; set; }

        /// <summary>
        /// Defaults are no proxy authorization header and the user agent header on.
        /// </summary>
        public RestClient(string apiUrl) : this(apiUrl, false)
        {
        }

        /// <summary>
        /// Keeps the user agent header on.
        /// </summary>
        public RestClient(string apiUrl, bool addProxyAuthorizationHeader) : this(apiUrl, addProxyAuthorizationHeader, true)
        {
        }

        public RestClient(string apiUrl, bool addProxyAuthorizationHeader, bool addUserAgentHeader)
        {
            ApiUrl = apiUrl;
            AddProxyAuthorizationHeader = addProxyAuthorizationHeader;
            AddUserAgentHeader = addUserAgentHeader;
        }

        /// <summary>
        /// Sends DELETE with the parameters in the query string and returns true on any 2xx status.
        /// Every other outcome throws, so false is never returned.
        /// </summary>
        public async Task<bool> DeleteAsync(string endPoint, Dictionary<string, string> urlParameters, string username, string password, CancellationToken cancellationToken)
        {
            using var client = new ObdenixHttpClient(AddProxyAuthorizationHeader, AddUserAgentHeader);
            // Both credentials must be non-blank. If either is missing, the request goes out with
            // no Authorization header.
            if (!username.IsNullOrWhiteSpace() && !password.IsNullOrWhiteSpace())
            {
                client.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Basic",
                        Convert.ToBase64String(Encoding.ASCII.GetBytes($"{username}:{password}")));
            }

            var apiUrl = $"{ApiUrl}/{endPoint}?";
            var builder = new StringBuilder(apiUrl);
            if (urlParameters != null)
            {
                foreach (var param in urlParameters)
                {
                    // Keys and values go into the URL exactly as given, without escaping.
                    builder.Append($"{param.Key}={param.Value}&");
                }
            }

            apiUrl = builder.ToString();

            try
            {
                using var response = await client.DeleteAsync(apiUrl, cancellationToken);
                if (response.IsSuccessStatusCode)
                {
                    return true;
                }

                // 401 maps to UnauthorizedRequestException. The catch below handles only
                // HttpRequestException, so this exception and the RestClientExceptions thrown in
                // the try reach the caller unchanged.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new UnauthorizedRequestException();
                }

                // A 500 uses the server's body as the message when there is one. With an empty
                // body it falls through to the status name, "InternalServerError".
                if (response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    var errorMessage = await response.Content.ReadAsStringAsync();

                    if (!errorMessage.IsNullOrEmpty())
                    {
                        throw new RestClientException(errorMessage);
                    }
                }

                // Any other status becomes a RestClientException named after the enum value, so
                // 404 gives "NotFound".
                throw new RestClientException(response.StatusCode.ToString());
            }
            catch (HttpRequestException httpEx)
            {
                // Transport failures such as a refused connection are rewrapped with only their
                // message. Cancellation surfaces as OperationCanceledException, which is not
                // caught.
                throw new RestClientException(httpEx.Message);
            }
        }

        /// <summary>
        /// Unauthenticated, uncancellable GET. Passing null credentials means no Authorization
        /// header is set.
        /// </summary>
        public Task<T> GetAsync<T>(string endPoint) where T : new()
        {
            return GetAsync<T>(endPoint, null, null);
        }

        public Task<T> GetAsync<T>(string endPoint, CancellationToken cancellationToken) where T : new()
        {
            return GetAsync<T>(endPoint, null, null, cancellationToken);
        }

        public Task<T> GetAsync<T>(string endPoint, string username, string password) where T : new()
        {
            return GetAsync<T>(endPoint, username, password, CancellationToken.None);
        }

        /// <summary>
        /// GET that turns the reply into T. Only 401 is treated as an error; the body of any other
        /// status, including 404 or 500, is still parsed. Callers therefore read StatusCode on T to
        /// tell a failure apart.
        /// </summary>
        public async Task<T> GetAsync<T>(string endPoint, string username, string password, CancellationToken cancellationToken) where T : new()
        {
            using var client = new ObdenixHttpClient(AddProxyAuthorizationHeader, AddUserAgentHeader);
            if (!username.IsNullOrWhiteSpace() && !password.IsNullOrWhiteSpace())
            {
                client.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Basic",
                        Convert.ToBase64String(Encoding.ASCII.GetBytes($"{username}:{password}")));
            }

            var apiUrl = $"{ApiUrl}/{endPoint}";
            try
            {
                using var response = await client.GetAsync(apiUrl, cancellationToken);
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new IoTDeviceUnauthorizedException();
                }

                // An empty or whitespace body leaves a fresh new T(), which is why T needs a
                // parameterless constructor.
                var retObj = new T();
                var reqValue = await response.Content.ReadAsStringAsync();
                if (!reqValue.IsNullOrWhiteSpace())
                {
                    retObj = JsonConvert.DeserializeObject<T>(reqValue);
                }
                // Any T with a public property named StatusCode, such as RestResponse, gets the
                // HTTP status written into it. The property must accept an HttpStatusCode, or
                // SetValue throws.
                if (retObj.GetType().GetProperty("StatusCode") != null)
                {
                    retObj.GetType().GetProperty("StatusCode").SetValue(retObj, response.StatusCode, null);
                }

                return retObj;
            }
            catch (HttpRequestException httpEx)
            {
                // Uses GetMostInnerMessage rather than Message, unlike the other calls.
                throw new RestClientException(httpEx.GetMostInnerMessage());
            }
            catch (JsonReaderException)
            {
                // Malformed JSON yields default(T), which is null for reference types, instead of
                // an exception. Other Json.NET errors are not caught here.
                return default;
            }
        }

        public Task<T> GetAsync<T>(string endPoint, string authToken) where T : new()
        {
            return GetAsync<T>(endPoint, authToken, CancellationToken.None);
        }
        /// <summary>
        /// GET with a Bearer token. Unlike the Basic overloads, the header is added
        /// unconditionally. Only 200 counts as success, so a 204 throws with the message
        /// "NoContent".
        /// </summary>
        public async Task<T> GetAsync<T>(string endPoint, string authToken, CancellationToken cancellationToken) where T : new()
        {
            using var client = new ObdenixHttpClient(AddProxyAuthorizationHeader, AddUserAgentHeader);
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + authToken);

            var apiUrl = $"{ApiUrl}/{endPoint}";
            try
            {
                using var response = await client.GetAsync(apiUrl, cancellationToken);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new RestClientException(response.StatusCode.ToString());
                }

                var retObj = new T();
                var reqValue = await response.Content.ReadAsStringAsync();
                if (!reqValue.IsNullOrWhiteSpace())
                {
                    retObj = JsonConvert.DeserializeObject<T>(reqValue);
                }

                if (retObj.GetType().GetProperty("StatusCode") != null)
                {
                    retObj.GetType().GetProperty("StatusCode").SetValue(retObj, response.StatusCode, null);
                }

                return retObj;
            }
            catch (HttpRequestException httpEx)
            {
                throw new RestClientException(httpEx.Message);
            }
        }

        public Task<bool> PostAsync(string endPoint, MultipartFormDataContent content, string username, string password)
        {
            return PostAsync(endPoint, content, username, password, CancellationToken.None);
        }

        /// <summary>
        /// POSTs caller-built multipart content and returns true on 2xx. The content is not
        /// disposed here, so the caller still owns it.
        /// </summary>
        public async Task<bool> PostAsync(string endPoint, MultipartFormDataContent content, string username, string password, CancellationToken cancellationToken)
        {
            using var client = new ObdenixHttpClient(AddProxyAuthorizationHeader, AddUserAgentHeader);
            if (!username.IsNullOrWhiteSpace() && !password.IsNullOrWhiteSpace())
            {
                client.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes($"{username}:{password}")));
            }

            var apiUrl = $"{ApiUrl}/{endPoint}";

            try
            {
                using var response = await client.PostAsync(apiUrl, content, cancellationToken);
                if (response.IsSuccessStatusCode)
                {
                    return true;
                }

                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new UnauthorizedRequestException();
                }

                if (response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    var errorMessage = await response.Content.ReadAsStringAsync();
                    if (!errorMessage.IsNullOrEmpty())
                    {
                        throw new RestClientException(errorMessage);
                    }
                }

                // Unlike DeleteAsync, the fallback message here is the localized general request
                // error, not the status name.
                throw new RestClientException(ResourcesHelper.GetValue("_General_RequestError"));
            }
            catch (HttpRequestException httpEx)
            {
                throw new RestClientException(httpEx.Message);
            }
        }

        public Task<bool> PostAsync(string endPoint, Dictionary<string, string> urlParameters, string username, string password)
        {
            return PostAsync(endPoint, urlParameters, username, password, CancellationToken.None);
        }

        /// <summary>
        /// POST whose parameters travel only in the query string, with no body. The URL is built as
        /// in DeleteAsync, so '?' is always present.
        /// </summary>
        public async Task<bool> PostAsync(string endPoint, Dictionary<string, string> urlParameters, string username, string password, CancellationToken cancellationToken)
        {
            using var client = new ObdenixHttpClient(AddProxyAuthorizationHeader, AddUserAgentHeader);
            if (!username.IsNullOrWhiteSpace() && !password.IsNullOrWhiteSpace())
            {
                client.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes($"{username}:{password}")));
            }

            var apiUrl = $"{ApiUrl}/{endPoint}?";

            var builder = new StringBuilder(apiUrl);
            if (urlParameters != null)
            {
                foreach (var param in urlParameters)
                {
                    builder.Append($"{param.Key}={param.Value}&");
                }
            }

            apiUrl = builder.ToString();

            try
            {
                // A null content argument sends the POST with no body.
                using var response = await client.PostAsync(apiUrl, null, cancellationToken);
                if (response.IsSuccessStatusCode)
                {
                    return true;
                }

                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new UnauthorizedRequestException();
                }

                if (response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    var errorMessage = await response.Content.ReadAsStringAsync();
                    if (!errorMessage.IsNullOrEmpty())
                    {
                        throw new RestClientException(errorMessage);
                    }
                }

                throw new RestClientException(response.StatusCode.ToString());
            }
            catch (HttpRequestException httpEx)
            {
                throw new RestClientException(httpEx.Message);
            }
        }

        /// <summary>
        /// Builds the URL and maps errors as the boolean POST does, with two differences: 401
        /// raises IoTDeviceUnauthorizedException, and a 2xx body is returned as T with StatusCode
        /// filled in.
        /// </summary>
        public async Task<T> PostAsync<T>(string endPoint, Dictionary<string, string> urlParameters, string username, string password, CancellationToken cancellationToken) where T : new()
        {
            using var client = new ObdenixHttpClient(AddProxyAuthorizationHeader, AddUserAgentHeader);
            if (!username.IsNullOrWhiteSpace() && !password.IsNullOrWhiteSpace())
            {
                client.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes($"{username}:{password}")));
            }

            var apiUrl = $"{ApiUrl}/{endPoint}?";

            var builder = new StringBuilder(apiUrl);
            if (urlParameters != null)
            {
                foreach (var param in urlParameters)
                {
                    builder.Append($"{param.Key}={param.Value}&");
                }
            }

            apiUrl = builder.ToString();

            try
            {
                using var response = await client.PostAsync(apiUrl, null, cancellationToken);
                if (response.IsSuccessStatusCode)
                {
                    // An empty body leaves a default-constructed T, as in GetAsync.
                    var retObj = new T();
                    var reqValue = await response.Content.ReadAsStringAsync();
                    if (!reqValue.IsNullOrWhiteSpace())
                    {
                        retObj = JsonConvert.DeserializeObject<T>(reqValue);
                    }

                    if (retObj.GetType().GetProperty("StatusCode") != null)
                    {
                        retObj.GetType().GetProperty("StatusCode").SetValue(retObj, response.StatusCode, null);
                    }

                    return retObj;
                }

                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new IoTDeviceUnauthorizedException();
                }

                if (response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    var errorMessage = await response.Content.ReadAsStringAsync();
                    if (!errorMessage.IsNullOrEmpty())
                    {
                        throw new RestClientException(errorMessage);
                    }
                }

                throw new RestClientException(response.StatusCode.ToString());
            }
            catch (HttpRequestException httpEx)
            {
                throw new RestClientException(httpEx.Message);
            }
        }

        /// <summary>
        /// Posts the pairs as application/x-www-form-urlencoded and parses the reply into T
        /// whatever its status. This overload takes no cancellation token and has no 401 branch.
        /// </summary>
        public async Task<T> PostAsync<T>(string endPoint, List<KeyValuePair<string, string>> formContent, string username = null, string password = null) where T : new()
        {
            using var client = new ObdenixHttpClient(AddProxyAuthorizationHeader, AddUserAgentHeader);
            if (!username.IsNullOrWhiteSpace() && !password.IsNullOrWhiteSpace())
            {
                client.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes($"{username}:{password}")));
            }

            var apiUrl = $"{ApiUrl}/{endPoint}";
            // BaseAddress is set to the same URL. Because PostAsync gets an absolute URL, the base
            // is not combined with it.
            client.BaseAddress = new Uri(apiUrl);

            // FormUrlEncodedContent encodes each pair and joins them with '&', so (name, "a b")
            // becomes "name=a+b".
            HttpContent content = new FormUrlEncodedContent(formContent);
            try
            {
                using var response = await client.PostAsync(apiUrl, content);
                var retObj = new T();
                var reqValue = await response.Content.ReadAsStringAsync();
                if (!reqValue.IsNullOrWhiteSpace())
                {
                    retObj = JsonConvert.DeserializeObject<T>(reqValue);
                }

                if (retObj.GetType().GetProperty("StatusCode") != null)
                {
                    retObj.GetType().GetProperty("StatusCode").SetValue(retObj, response.StatusCode, null);
                }

                return retObj;
            }
            catch (HttpRequestException httpEx)
            {
                throw new RestClientException(httpEx.Message);
            }
        }

        public Task<bool> PostFileAsync(string endPoint, string fileUrl, Dictionary<string, string> urlParameters, string contentType, string username, string password)
        {
            return PostFileAsync(endPoint, fileUrl, urlParameters, contentType, username, password, CancellationToken.None);
        }

        /// <summary>
        /// Uploads a file read from fileUrl as a single multipart part named "file", writing the
        /// multipart framing by hand. Returns true only for 200 or 202, so a 201 ends as the
        /// general request error.
        /// </summary>
        public async Task<bool> PostFileAsync(string endPoint, string fileUrl, Dictionary<string, string> urlParameters, string contentType, string username, string password, CancellationToken cancellationToken)
        {
            // A fresh GUID per call is the boundary. "\r\n--<guid>\r\n" opens the part and
            // "\r\n--<guid>--\r\n" closes it.
            string boundary = Guid.NewGuid().ToString();
            byte[] boundarBytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

            var apiUrl = $"{ApiUrl}/{endPoint}";
            var builder = new StringBuilder(apiUrl);
            // Unlike DeleteAsync, '?' is appended only when parameters are given, so null
            // parameters leave the URL as ApiUrl/endPoint.
            if (urlParameters != null)
            {
                builder.Append("?");

                foreach (var param in urlParameters)
                {
                    builder.Append($"{param.Key}={param.Value}&");
                }

                apiUrl = builder.ToString();
            }

            // Cancellation is checked here and on each async write. WebRequest.Create,
            // GetRequestStream and GetResponse do not take the token.
            cancellationToken.ThrowIfCancellationRequested();
            var request = (HttpWebRequest)WebRequest.Create(apiUrl);
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.Method = "POST";
            request.KeepAlive = true;
            // 180 * 1000 ms sets a three-minute timeout on the request.
            request.Timeout = 180 * 1000;
            // Default credentials are set alongside any Basic header added below.
            request.Credentials = CredentialCache.DefaultCredentials;

            if (!username.IsNullOrWhiteSpace() && !password.IsNullOrWhiteSpace())
            {
                // Uses the same Basic scheme as the HttpClient calls, but the user:password bytes
                // come from ISO-8859-1 rather than ASCII.
                request.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1")
                    .GetBytes(username + ":" + password)));
            }

            // All headers must be set before this line, because once the request stream is opened
            // the headers can no longer change.
            var requestStream = request.GetRequestStream();

            await requestStream.WriteAsync(new ReadOnlyMemory<byte>(boundarBytes, 0, boundarBytes.Length), cancellationToken);

            // The whole fileUrl becomes the part's filename and contentType its Content-Type. The
            // blank line ends the part headers.
            string header = $"Content-Disposition: form-data; name=\"file\"; filename=\"{fileUrl}\"\r\nContent-Type: {contentType}\r\n\r\n";

            byte[] bufHeader = Encoding.UTF8.GetBytes(header);
            await requestStream.WriteAsync(new ReadOnlyMemory<byte>(bufHeader, 0, bufHeader.Length), cancellationToken);

            try
            {
                // fileUrl is opened with WebRequest, so it may use any scheme WebRequest handles,
                // such as http, ftp or file.
                var fileRequest = WebRequest.Create(fileUrl);
                using (var fileStream = fileRequest.GetResponse().GetResponseStream())
                {
                    if (fileStream != null)
                    {
                        // Copies in 4 KB chunks. Reads are synchronous, and writes are awaited
                        // with the token.
                        var buffer = new byte[4096];
                        int bytesRead;
                        while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            await requestStream.WriteAsync(new ReadOnlyMemory<byte>(buffer, 0, bytesRead), cancellationToken);
                        }

                        var terminator = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
                        await requestStream.WriteAsync(new ReadOnlyMemory<byte>(terminator, 0, terminator.Length), cancellationToken);

                        // Closing the stream completes the body before GetResponse is called.
                        requestStream.Close();
                    }
                    else
                    {
                        // Thrown inside the try but outside the WebException catch, so it reaches
                        // the caller as is.
                        throw new RestClientException(ResourcesHelper.GetValue("RestClient_ConnectionError_"));
                    }
                }

                var response = request.GetResponse();
                if (((HttpWebResponse)response).StatusCode == HttpStatusCode.OK ||
                    ((HttpWebResponse)response).StatusCode == HttpStatusCode.Accepted)
                {
                    response.Close();
                    return true;
                }

                if (((HttpWebResponse)response).StatusCode == HttpStatusCode.Unauthorized)
                {
                    response.Close();
                    throw new UnauthorizedRequestException();
                }

                throw new RestClientException(ResourcesHelper.GetValue("_General_RequestError"));
            }
            catch (WebException webEx)
            {
                // Connection failures, and error statuses that GetResponse reports as
                // WebException, are rewrapped using the exception's full ToString text, stack
                // trace included.
                throw new RestClientException(webEx.ToString());
            }
        }

        /// <summary>
        /// Uploads caller-built multipart content after reporting one progress message. Success
        /// reads the body and discards it. 401 raises IoTDeviceUnauthorizedException, and any other
        /// status raises a MessageException carrying the status code. HttpRequestException is not
        /// caught here.
        /// </summary>
        public async Task PostFileExAsync(string endPoint, MultipartFormDataContent content, Dictionary<string, string> urlParameters, string username, string password, string packageName, IProgress<string> progress, CancellationToken cancellationToken)
        {
            progress?.Report(ResourcesHelper.GetValue("_General_TransmittingPackage_thisCouldTakeAFewMinutes_"));
            cancellationToken.ThrowIfCancellationRequested();

            var apiUrl = $"{ApiUrl}/{endPoint}";
            var builder = new StringBuilder(apiUrl);
            if (urlParameters != null)
            {
                builder.Append("?");

                foreach (var param in urlParameters)
                {
                    builder.Append($"{param.Key}={param.Value}&");
                }

                apiUrl = builder.ToString();
            }

            cancellationToken.ThrowIfCancellationRequested();
            using var client = new ObdenixHttpClient(AddProxyAuthorizationHeader, AddUserAgentHeader);
            // Basic auth is always sent here, without the non-blank check, so null username and
            // password encode just ":".
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.ASCII.GetBytes($"{username}:{password}")));

            using var message = await client.PostAsync(apiUrl, content, cancellationToken);
            if (message.IsSuccessStatusCode)
            {
                await message.Content.ReadAsStringAsync();
                return;
            }

            if (message.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new IoTDeviceUnauthorizedException();
            }

            throw new MessageException(
                ResourcesHelper.GetValue("_General_UnknownErrorOccurredDuringUploadingThePackageBundle_HTTPStat",
                    message.StatusCode));
        }

        /// <summary>
        /// Follows the same flow as the multipart overload, but wraps fileContents in one
        /// application/octet-stream part whose name and filename both come from packageName.
        /// </summary>
        public async Task PostFileExAsync(string endPoint, byte[] fileContents, Dictionary<string, string> urlParameters, string username, string password, string packageName, IProgress<string> progress, CancellationToken cancellationToken)
        {
            byte[] fContents = fileContents;

            progress?.Report(ResourcesHelper.GetValue("RestClient_TransmittingPackage_"));
            cancellationToken.ThrowIfCancellationRequested();

            var apiUrl = $"{ApiUrl}/{endPoint}";
            var builder = new StringBuilder(apiUrl);
            if (urlParameters != null)
            {
                builder.Append("?");

                foreach (var param in urlParameters)
                {
                    builder.Append($"{param.Key}={param.Value}&");
                }

                apiUrl = builder.ToString();
            }

            cancellationToken.ThrowIfCancellationRequested();
            using var client = new ObdenixHttpClient(AddProxyAuthorizationHeader, AddUserAgentHeader);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.ASCII.GetBytes($"{username}:{password}")));
            var boundary = Guid.NewGuid().ToString();

            // The boundary is "-----PCK" followed by a GUID, so it differs on every call.
            using var content = new MultipartFormDataContent("-----PCK" + boundary);
            var dataContent = new ByteArrayContent(fContents);
            {
                dataContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                // Quotes are added around packageName before it is set as both the part name and
                // the filename.
                dataContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                {
                    Name = $"\"{packageName}\"",
                    FileName = $"\"{packageName}\""
                };
                // The part is disposed together with the multipart content after the post, so it
                // is still readable when the post serializes it.
                content.Add(dataContent);
            }

            // ConfigureAwait(false) lets the continuation run without the captured context, as the
            // later await here and those in ReadFileAsync do too.
            using var message = await client.PostAsync(new Uri(apiUrl), content, cancellationToken).ConfigureAwait(false);
            if (message.IsSuccessStatusCode)
            {
                await message.Content.ReadAsStringAsync().ConfigureAwait(false);
                return;
            }

            if (message.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new IoTDeviceUnauthorizedException();
            }

            throw new MessageException(ResourcesHelper.GetValue("_General_UnknownErrorOccurredDuringUploadingThePackageBundle_HTTPStat", message.StatusCode));
        }

        public Task<string> ReadFileAsync(string endPoint, string username, string password)
        {
            return ReadFileAsync(endPoint, username, password, CancellationToken.None);
        }

        /// <summary>
        /// GETs ApiUrl/endPoint and returns the body as text on 2xx. 401 raises
        /// UnauthorizedRequestException, and any other status raises the localized general error
        /// without the body being read.
        /// </summary>
        public async Task<string> ReadFileAsync(string endPoint, string username, string password, CancellationToken cancellationToken)
        {
            using var client = new ObdenixHttpClient(AddProxyAuthorizationHeader, AddUserAgentHeader);
            if (!username.IsNullOrWhiteSpace() && !password.IsNullOrWhiteSpace())
            {
                client.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Basic",
                        Convert.ToBase64String(Encoding.ASCII.GetBytes($"{username}:{password}")));
            }

            var apiUrl = $"{ApiUrl}/{endPoint}";

            try
            {
                using var response = await client.GetAsync(new Uri(apiUrl), cancellationToken).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }

                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new UnauthorizedRequestException();
                }

                throw new RestClientException(ResourcesHelper.GetValue("_General_RequestError"));
            }
            catch (HttpRequestException httpEx)
            {
                // Unlike most calls, the wrapped message is the exception's full ToString text.
                throw new RestClientException(httpEx.ToString());
            }
        }
    }
}
