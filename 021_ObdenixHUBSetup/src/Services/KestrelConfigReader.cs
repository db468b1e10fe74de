/*
 * Reads the API's listener ports from an appsettings.json file. TryRead parses the file leniently
 * and requires a Kestrel:Endpoints object. It takes the HTTP port from the endpoint named by the
 * caller, and the HTTPS port and certificate presence from the "Https" endpoint. PortFromUrl turns
 * each Url string into port text. A null result means the file or section could not be read; a
 * record with null ports means an endpoint or its port was missing.
 */
using System;
using System.Text.Json;

namespace Obdenix.HUB.Setup.Services
{
    /// <summary>
    /// Reads the API's Kestrel listener endpoints out of appsettings.json.
    /// Tolerant of comments and trailing commas.
    /// </summary>
    public static class KestrelConfigReader
    {
        /// <summary>
        /// Ports stay as text as written. HasHttps is true whenever an "Https" object exists, even
        /// if its Url gives no usable port.
        /// </summary>
        public sealed record KestrelEndpoints
        {
            public string? HttpPort { get; init; }
            public bool HasHttps { get; init; }
            public string? HttpsPort { get; init; }
            public bool HttpsHasCertificate { get; init; }
        }

        /// <summary>
        /// Extracts the ports from a Kestrel Url (http://localhost:8082 -> 8082,
        /// https://localhost:8083/ -> 8083); null when the URL carries no port.
        /// </summary>
        internal static string? PortFromUrl(string? url)
        {
            if (string.IsNullOrWhiteSpace(url)) return null;
            var colon = url.LastIndexOf(':');
            if (colon < 0 || colon == url.Length - 1) return null;

            // Only trailing slashes are removed, so "8083/api" still fails to parse and yields
            // null.
            var portText = url[(colon + 1)..].TrimEnd('/');
            // The original text is returned rather than the parsed number, so "08082" comes back
            // unchanged.
            return int.TryParse(portText, out var port) && port is >= 1 and <= 65535
                ? portText
                : null;
        }

        /// <summary>
        /// Never throws; any read/parse problem -> null.
        /// </summary>
        public static KestrelEndpoints? TryRead(string? appSettingsPath, string httpEndpointName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(appSettingsPath) || !System.IO.File.Exists(appSettingsPath)) return null;

                var options = new JsonDocumentOptions
                {
                    CommentHandling = JsonCommentHandling.Skip,
                    AllowTrailingCommas = true,
                };
                using var doc = JsonDocument.Parse(System.IO.File.ReadAllText(appSettingsPath), options);

                if (!doc.RootElement.TryGetProperty("Kestrel", out var kestrel)
                    || kestrel.ValueKind != JsonValueKind.Object
                    || !kestrel.TryGetProperty("Endpoints", out var endpoints)
                    || endpoints.ValueKind != JsonValueKind.Object)
                {
                    return null;
                }

                string? httpPort = null;
                if (endpoints.TryGetProperty(httpEndpointName, out var http) && http.ValueKind == JsonValueKind.Object)
                {
                    httpPort = PortFromUrl(ReadString(http, "Url"));
                }

                var hasHttps = false;
                var hasCert = false;
                string? httpsPort = null;
                if (endpoints.TryGetProperty("Https", out var https) && https.ValueKind == JsonValueKind.Object)
                {
                    hasHttps = true;
                    httpsPort = PortFromUrl(ReadString(https, "Url"));
                    // Only the presence of a Certificate object is checked; its contents are not
                    // read.
                    hasCert = https.TryGetProperty("Certificate", out var cert) && cert.ValueKind == JsonValueKind.Object;
                }

                return new KestrelEndpoints
                {
                    HttpPort = httpPort,
                    HasHttps = hasHttps,
                    HttpsPort = httpsPort,
                    HttpsHasCertificate = hasCert,
                };
            }
            catch (Exception ex)
            {
                LogService.LogWarning($"Could not read Kestrel endpoints from {appSettingsPath}: {ex.Message}");
                return null;
            }
        }

        private static string? ReadString(JsonElement element, string property)
            => element.TryGetProperty(property, out var value) && value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : null;
    }
}
