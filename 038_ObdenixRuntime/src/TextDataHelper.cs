  using System.IO;
  using System.Net.Http;
  using System.Threading.Tasks;

  using Obdenix.Common.Logging;
  using System.Net.Http.Headers;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Reads text from packaged or local files (ts-pbmx, ts-pbmxdata) or over HTTP(S).
    /// </summary>
    internal static class TextDataHelper
    {
        #region Öffentliche Methoden



        #region GetFromUriAsync

        public static Task<string?> GetFromUriAsync(string uriString, string obdeNixID) =>
            GetFromUriAsync(uriString, null, obdeNixID, false);

        public static Task<string?> GetFromUriAsync(string uriString, string obdeNixID, bool throwIfFails) =>
            GetFromUriAsync(uriString, null, obdeNixID, throwIfFails);

        public static Task<string?> GetFromUriAsync(string uriString, AuthenticationHeaderValue? authentication, string obdeNixID) =>
            GetFromUriAsync(uriString, authentication, obdeNixID, false);

        /// <summary>
        /// Gets data from the specified <see cref="Uri"/> as a <see cref="string"/>.
        /// </summary>
        /// <param name="uriString">The uri string of the data to get.</param>
        /// <param name="obdeNixID">The Obdenix ID for URIs with the pbmx data-scheme.</param>
        /// <param name="authentication">The <see cref="AuthenticationHeaderValue"/> to use or <c>null</c>.</param>
        /// <param name="throwIfFails">Should the method rethrow any exception that occurs while trying to retrieve the content?</param>
        /// <returns></returns>
        public static async Task<string?> GetFromUriAsync(string uriString, AuthenticationHeaderValue? authentication, string obdeNixID, bool throwIfFails)
        {
            string? result = null;
            try
            {
                var preview = App.Preview;
                var uri = new Uri(uriString);
                if (uri.Scheme == "ts-pbmx" || uri.Scheme == "ts-pbmxdata")
                {
                    // The ID is required only for the local schemes. It throws if blank, and that
                    // is caught below like any other failure.
                    uri = UriSchemeHelper.ConvertPmbxSchemes(uri, obdeNixID.GetOrThrowIfNullOrWhiteSpace(nameof(obdeNixID)), preview: preview);
                    // The converted ms-appx or ms-appdata URI is opened as a file in the program's
                    // folder or in the local state folder.
                    var fileInfo = new FileInfo(UriSchemeHelper.ConvertAppDataSchemeToLocalFolder(uri.ToString().Replace("ms-appx:///", AppContext.BaseDirectory))!);
                    using var fileStream = fileInfo.OpenRead();
                    using var sr = new StreamReader(fileStream);
                    result = await sr.ReadToEndAsync().ConfigureAwait(true);
                }
                else if (uri.Scheme == "http" || uri.Scheme == "https")
                {
                    using var client = new HttpClient();
                    // A short 4 s timeout keeps a slow server from holding up the display. A
                    // timeout ends in the catch below.
                    client.Timeout = TimeSpan.FromSeconds(4);

                    // A header whose scheme is "None" is treated as no authentication.
                    if (authentication != null && authentication.Scheme != "None")
                    {
                        var authenticationBytes = System.Text.Encoding.ASCII.GetBytes(authentication.Parameter);
                        client.DefaultRequestHeaders.Authorization = authentication;
                    }

                    var responseMessage = await client.GetAsync(uri);
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        result = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(true);
                    }
                    else
                    {
                        throw new InvalidOperationException($"Unknown error occurred during processing the request. (HTTP status: {responseMessage.StatusCode})");
                    }
                }
                else
                {
                    throw new InvalidOperationException("URI scheme is not valid.");
                }
            }
            catch (Exception exception)
            {
                // Every failure is logged. Unless throwIfFails is set, the caller gets null, so
                // null means either a failure or no data.
                Log.Error(exception);
                if (throwIfFails)
                {
                    throw;
                }
            }

            return result;
        }

        #endregion

        #endregion
    }
}
