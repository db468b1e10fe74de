/*
 * Sends REST requests through the shared HttpClientSingleton and turns the HTTP responses into
 * booleans, strings, deserialized objects or exceptions. Every method builds its own
 * HttpRequestMessage and sets an Authorization header: the caller's header if given, else Basic
 * from username:password, or Bearer for the token overload of GetAsync. It then sends through
 * SendProxyAwareAsync when addProxyAuth is true and SendAgentAwareAsync otherwise. Nested finally
 * blocks dispose the response first and then the request, so nothing read from a response can be
 * used after the method returns.
 */
using System.Text;
using Newtonsoft.Json;
using Obdenix.Designer.RestClient;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Network.Http;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Static-only helper; it holds no state of its own, and the only shared object is
    /// HttpClientSingleton.Instance.
    /// </summary>
    internal class RestHelper
    {
        #region DELETE

        /// <summary>
        /// Returns true only for 200 OK; every other outcome throws, so a false result never comes
        /// back to the caller.
        /// </summary>
        public static async Task<bool> DeleteAsync(string uri, Dictionary<string, string> urlParameters, string username, string password, CancellationToken cancellationToken, bool addProxyAuth = false, AuthenticationHeaderValue authenticationHeaderValue = null)
        {
            // The parameters are always passed through, so a null dictionary leaves the uri
            // unchanged, while an empty one leaves a bare trailing '?'.
            uri = FormUriWithParameters(uri, urlParameters);
            var request = new HttpRequestMessage(HttpMethod.Delete, uri);

            try
            {
                // Only a non-blank username or a supplied header adds Authorization, and a
                // supplied header wins over the credentials. For example, username "u" and
                // password "p" give "Basic dTpw", the Base64 of "u:p".
                if (!string.IsNullOrWhiteSpace(username) || authenticationHeaderValue != null)
                {
                    request.Headers.Authorization = authenticationHeaderValue ?? new AuthenticationHeaderValue("Basic",
                                                        Convert.ToBase64String(
                                                            Encoding.ASCII.GetBytes($"{username}:{password}")));
                }

                HttpResponseMessage response = null;
                try
                {
                    response = addProxyAuth ? await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken, false).ConfigureAwait(false) : await HttpClientSingleton.Instance.SendAgentAwareAsync(request, cancellationToken, false).ConfigureAwait(false);

                    // 401 maps to UnauthorizedRequestException, and 500 with a non-empty body maps
                    // to RestClientException carrying that body. A 500 with an empty body, and any
                    // status not listed, falls through to the exception below with the status
                    // name, e.g. "NotFound". Other 2xx codes such as 204 also end up there.
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;

                        case HttpStatusCode.Unauthorized:
                            throw new UnauthorizedRequestException();

                        case HttpStatusCode.InternalServerError:
                            var error = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                            if (!string.IsNullOrEmpty(error))
                            {
                                throw new RestClientException(error);
                            }

                            break;
                    }

                    throw new RestClientException(response.StatusCode.ToString());
                }
                finally
                {
                    // This inner finally runs before the outer one, so the response is released
                    // before its request.
                    response?.Dispose();
                }
            }
            finally
            {
                request?.Dispose();
            }
        }

        #endregion

        #region GET

        /// <summary>
        /// Sends no credentials; with a null username and header, the target overload adds no
        /// Authorization header.
        /// </summary>
        public static Task<T> GetAsync<T>(string uri, CancellationToken cancellationToken, bool addProxyAuth = false) where T : new()
        {
            return GetAsync<T>(uri, null, null, cancellationToken, addProxyAuth, null);
        }

        /// <summary>
        /// Deserializes the JSON body into T. Only 401 is treated as an error; for any other status
        /// the body is still parsed, so an error body may come back as a T.
        /// </summary>
        public static async Task<T> GetAsync<T>(string uri, string username, string password, CancellationToken cancellationToken, bool addProxyAuth = false, AuthenticationHeaderValue authenticationHeaderValue = null) where T : new()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, uri);

            try
            {
                if (!string.IsNullOrWhiteSpace(username) || authenticationHeaderValue != null)
                {
                    request.Headers.Authorization = authenticationHeaderValue ?? new AuthenticationHeaderValue("Basic",
                                                        Convert.ToBase64String(
                                                            Encoding.ASCII.GetBytes($"{username}:{password}")));
                }

                HttpResponseMessage response = null;
                try
                {
                    response = addProxyAuth ? await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken, false).ConfigureAwait(false) : await HttpClientSingleton.Instance.SendAgentAwareAsync(request, cancellationToken, false).ConfigureAwait(false);

                    // This check uses a different exception type than DeleteAsync, PostAsync and
                    // PutAsync use for 401.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new IoTDeviceUnauthorizedException();
                    }

                    // Constructing T first means an empty or whitespace-only body returns a
                    // default-constructed instance rather than null; this is why T needs the new()
                    // constraint.
                    var responseObj = new T();
                    string responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    if (!string.IsNullOrWhiteSpace(responseString))
                    {
                        // A JsonReaderException thrown here is caught below and makes the method
                        // return default(T), which is null for reference types, not the instance
                        // built above.
                        responseObj = JsonConvert.DeserializeObject<T>(responseString);
                    }

                    // If T has a public StatusCode property, it is set to the HTTP status by
                    // reflection, so callers can see the status even when the body was empty. The
                    // property must accept an HttpStatusCode value for SetValue to succeed.
                    if (responseObj.GetType().GetProperty("StatusCode") != null)
                    {
                        responseObj.GetType().GetProperty("StatusCode")?.SetValue(responseObj, response.StatusCode);
                    }

                    return responseObj;
                }
                catch (HttpRequestException ex)
                {
                    // Transport failures are rethrown as RestClientException, using the message
                    // from GetMostInnerMessage.
                    throw new RestClientException(ex.GetMostInnerMessage());
                }
                catch (JsonReaderException)
                {
                    // eat exception
                    return default;
                }
                finally
                {
                    response?.Dispose();
                }
            }
            finally
            {
                request?.Dispose();
            }
        }

        /// <summary>
        /// Always sends a Bearer header, even if authToken is null. It has no 401 check and no
        /// catch blocks, so every status is deserialized and any exception passes to the caller
        /// unchanged.
        /// </summary>
        public static async Task<T> GetAsync<T>(string uri, string authToken, CancellationToken cancellationToken, bool addProxyAuth = false) where T : new()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, uri);

            try
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authToken);

                HttpResponseMessage response = null;
                try
                {
                    response = addProxyAuth ? await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken, false).ConfigureAwait(false) : await HttpClientSingleton.Instance.SendAgentAwareAsync(request, cancellationToken, false).ConfigureAwait(false);

                    var responseObj = new T();
                    string responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    if (!string.IsNullOrWhiteSpace(responseString))
                    {
                        responseObj = JsonConvert.DeserializeObject<T>(responseString);
                    }

                    if (responseObj.GetType().GetProperty("StatusCode") != null)
                    {
                        responseObj.GetType().GetProperty("StatusCode")?.SetValue(responseObj, response.StatusCode);
                    }

                    return responseObj;
                }
                finally
                {
                    response?.Dispose();
                }
            }
            finally
            {
                request?.Dispose();
            }
        }

        #endregion

        #region POST

        /// <summary>
        /// Unlike DeleteAsync and PutAsync, the uri is rewritten only when the dictionary has
        /// entries, so null or empty parameters leave it exactly as given.
        /// </summary>
        public static async Task<bool> PostAsync(string uri, string username, string password, CancellationToken cancellationToken, Dictionary<string, string> urlParameters = null, HttpContent content = null, bool addProxyAuth = false, AuthenticationHeaderValue authenticationHeaderValue = null)
        {
            if (urlParameters != null && urlParameters.Count > 0)
            {
                uri = FormUriWithParameters(uri, urlParameters);
            }

            var request = new HttpRequestMessage(HttpMethod.Post, uri);

            try
            {
                if (!string.IsNullOrWhiteSpace(username) || authenticationHeaderValue != null)
                {
                    request.Headers.Authorization = authenticationHeaderValue ?? new AuthenticationHeaderValue("Basic",
                                                        Convert.ToBase64String(
                                                            Encoding.ASCII.GetBytes($"{username}:{password}")));
                }

                if (content != null)
                {
                    // The content becomes owned by the request; disposing the request below also
                    // disposes this HttpContent, so a caller cannot send the same content instance
                    // again.
                    request.Content = content;
                }

                HttpResponseMessage response = null;
                try
                {
                    // Goes through SendRequestAsync, which makes the same proxy-or-agent choice as
                    // the inline calls in the other methods.
                    response = await SendRequestAsync(request, addProxyAuth, cancellationToken).ConfigureAwait(false);

                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;

                        case HttpStatusCode.Unauthorized:
                            throw new UnauthorizedRequestException();

                        case HttpStatusCode.InternalServerError:
                            var error = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                            if (!string.IsNullOrEmpty(error))
                            {
                                throw new RestClientException(error);
                            }

                            break;
                    }

                    throw new RestClientException(response.StatusCode.ToString());
                }
                catch (HttpRequestException ex)
                {
                    // Wraps the outer exception message, whereas GetAsync uses
                    // GetMostInnerMessage.
                    throw new RestClientException(ex.Message);
                }
                finally
                {
                    response?.Dispose();
                }
            }
            finally
            {
                request?.Dispose();
            }
        }

        #endregion

        #region READ

        /// <summary>
        /// Returns the raw body text only for 200 OK. 401 raises UnauthorizedRequestException, and
        /// any other status, including other 2xx codes, raises a RestClientException with a generic
        /// localized message. Only username and password can set Authorization here.
        /// </summary>
        public static async Task<string> ReadFileAsync(string uri, string username = null, string password = null, CancellationToken cancellationToken = default, bool addProxyAuth = false)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, uri);

            try
            {
                if (!string.IsNullOrWhiteSpace(username))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                                                        Convert.ToBase64String(
                                                            Encoding.ASCII.GetBytes($"{username}:{password}")));
                }

                HttpResponseMessage response = null;
                try
                {
                    response = addProxyAuth ? await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken, false).ConfigureAwait(false) : await HttpClientSingleton.Instance.SendAgentAwareAsync(request, cancellationToken, false).ConfigureAwait(false);

                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            // The body is read inside the try, before the finally block disposes
                            // the response.
                            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                        case HttpStatusCode.Unauthorized:
                            throw new UnauthorizedRequestException();

                        default:
                            throw new RestClientException(ResourcesHelper.GetValue("_General_RequestError"));
                    }
                }
                finally
                {
                    response?.Dispose();
                }
            }
            finally
            {
                request?.Dispose();
            }
        }

        #endregion

        #region WRITE

        /// <summary>
        /// Uploads multipart content and returns nothing on success; any 2xx status counts as
        /// success because IsSuccessStatusCode is checked. The progress message is reported before
        /// anything is sent.
        /// </summary>
        public static async Task PostFileExAsync(string uri, MultipartFormDataContent content, Dictionary<string, string> urlParameters, string username, string password, string packageName, IProgress<string> progress, CancellationToken cancellationToken, bool addProxyAuth = false)
        {
            progress?.Report(ResourcesHelper.GetValue("_General_TransmittingPackage_thisCouldTakeAFewMinutes_"));

            // Cancellation is checked before and after building the uri, so a token that is
            // already cancelled stops the call before any request object exists.
            cancellationToken.ThrowIfCancellationRequested();

            // Null parameters leave the uri as given; an empty dictionary appends a bare '?'.
            uri = FormUriWithParameters(uri, urlParameters);

            cancellationToken.ThrowIfCancellationRequested();

            var request = new HttpRequestMessage(HttpMethod.Post, uri);

            try
            {
                // Basic authorization is always set, with no blank-username check; null
                // credentials encode as ":".
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                                                Convert.ToBase64String(
                                                    Encoding.ASCII.GetBytes($"{username}:{password}")));

                request.Content = content;

                HttpResponseMessage response = null;
                try
                {
                    response = addProxyAuth ? await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken, false).ConfigureAwait(false) : await HttpClientSingleton.Instance.SendAgentAwareAsync(request, cancellationToken, false).ConfigureAwait(false);

                    // 401 raises IoTDeviceUnauthorizedException; every other non-success status
                    // raises MessageException, whose localized text is formatted with the status
                    // code.
                    if (!response.IsSuccessStatusCode)
                    {
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            throw new IoTDeviceUnauthorizedException();
                        }

                        throw new MessageException(ResourcesHelper.GetValue("RestClient_UnknownErrorOccurredDuringUploadingThePackageBundle_HTTPStat", response.StatusCode));
                    }
                }
                finally
                {
                    response?.Dispose();
                }
            }
            finally
            {
                request?.Dispose();
            }
        }

        #endregion

        #region UPDATE

        /// <summary>
        /// Same status mapping as DeleteAsync. In addition, HttpRequestException is wrapped in
        /// RestClientException, as PostAsync does.
        /// </summary>
        public static async Task<bool> PutAsync(string uri, Dictionary<string, string> urlParameters, string username, string password, CancellationToken cancellationToken, bool addProxyAuth = false, AuthenticationHeaderValue authenticationHeaderValue = null)
        {
            uri = FormUriWithParameters(uri, urlParameters);
            var request = new HttpRequestMessage(HttpMethod.Put, uri);

            try
            {
                if (!string.IsNullOrWhiteSpace(username) || authenticationHeaderValue != null)
                {
                    request.Headers.Authorization = authenticationHeaderValue ?? new AuthenticationHeaderValue("Basic",
                                                        Convert.ToBase64String(
                                                            Encoding.ASCII.GetBytes($"{username}:{password}")));
                }

                HttpResponseMessage response = null;
                try
                {
                    response = addProxyAuth ? await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken, false).ConfigureAwait(false) : await HttpClientSingleton.Instance.SendAgentAwareAsync(request, cancellationToken, false).ConfigureAwait(false);

                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;

                        case HttpStatusCode.Unauthorized:
                            throw new UnauthorizedRequestException();

                        case HttpStatusCode.InternalServerError:
                            var error = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                            if (!string.IsNullOrEmpty(error))
                            {
                                throw new RestClientException(error);
                            }

                            break;
                    }

                    throw new RestClientException(response.StatusCode.ToString());
                }
                catch (HttpRequestException ex)
                {
                    throw new RestClientException(ex.Message);
                }
                finally
                {
                    response?.Dispose();
                }
            }
            finally
            {
                request?.Dispose();
            }
        }

        #endregion

        #region HELPERS

        /// <summary>
        /// Shared by PostAsync; picks SendProxyAwareAsync when addProxyAuth is true and
        /// SendAgentAwareAsync otherwise, with the same trailing false argument as the inline
        /// calls.
        /// </summary>
        private static async Task<HttpResponseMessage> SendRequestAsync(HttpRequestMessage request, bool addProxyAuth, CancellationToken cancellationToken)
        {
            return addProxyAuth ? await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken, false).ConfigureAwait(false) : await HttpClientSingleton.Instance.SendAgentAwareAsync(request, cancellationToken, false).ConfigureAwait(false);
        }

        private static string FormUriWithParameters(string uri, Dictionary<string, string> parameters)
        {
            var sb = new StringBuilder(uri);

            // With no dictionary, the uri comes back unchanged except that any trailing '&'
            // characters are trimmed from it.
            if (parameters == null)
            {
                return sb.ToString().TrimEnd('&');
            }

            // The '?' is added before the loop, so an empty dictionary yields "uri?", which
            // TrimEnd('&') does not remove.
            sb.Append('?');

            foreach (var parameter in parameters)
            {
                sb.Append($"{parameter.Key}={parameter.Value}&");
            }

            // Strips the separator left by the last pair: "a=1&b=2&" becomes "a=1&b=2".
            return sb.ToString().TrimEnd('&');
        }

        #endregion
    }
}
