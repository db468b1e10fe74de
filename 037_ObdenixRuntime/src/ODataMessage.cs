/*
 * Adapts a plain stream, status code and header dictionary to the OData library's response-message
 * interfaces so its reader can consume content fetched elsewhere. Header lookup returns null for
 * an unknown name, a null header value is stored as empty, and Dispose releases the assigned
 * stream.
 */
using Microsoft.OData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Obdenix.Runtime
{
    public sealed class ODataMessage : IODataResponseMessage, IODataResponseMessageAsync, IDisposable
    {
        public Stream Stream { get; set; }

        public int StatusCode { get; set; }

        public IEnumerable<KeyValuePair<string, string>> Headers => _headers;

        public void Dispose()
        {
            if (Stream != null)
            {
                Stream.Dispose();
            }
        }

        public string GetHeader(string headerName)
        {
            return !_headers.TryGetValue(headerName, out string value) ? null : value;
        }

        public void SetHeader(string headerName, string headerValue)
        {
            _headers[headerName] = headerValue ?? string.Empty;
        }

        public Stream GetStream()
        {
            return Stream;
        }

        public Task<Stream> GetStreamAsync()
        {
            // Hands back the same stream object that GetStream returns.
            return Task.Run(() => Stream);
        }

        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
    }
}
