using System;
using System.Text;

namespace Obdenix.Runtime;

/// <summary>
/// Provides helper methods for API endpoints.
/// </summary>
internal static class EndPointHelper
{
    /// <summary>
    /// Creates a URI for a given host and for a given port.
    /// </summary>
    /// <param name="host">The host. This can be a domain name or an IP address.</param>
    /// <param name="port">The port. If the port is specified, the URI will contain it.</param>
    /// <returns>The URI for the given host and port.</returns>
    public static Uri CreateUri(string host, string port)
    {
        var uri = new StringBuilder();
        
        uri.Append("http://");
        
        if (!host.Contains(":"))
        {
            uri.Append(host);
        }
        else
        {
            uri.AppendFormat("[{0}]", host);
        }

        // An empty port string is still appended, giving a trailing colon.
        if (port != null)
        {
            uri.Append(':');
            uri.Append(port);
        }

        return new Uri(uri.ToString());
    }
}
