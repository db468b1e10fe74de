using System;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace Obdenix.Runtime.Web.Core
{
    /// <summary>
    /// Process-wide HTTP client for proxied pages, plus a helper that injects a &lt;base href&gt; so the page's
    /// relative URLs keep pointing at the target.
    /// </summary>
    internal static partial class WebPageProxy
    {
        /// <summary>
        /// The client is shared by the whole process and never disposed; every request gets 20
        /// seconds and follows redirects.
        /// </summary>
        public static HttpClient Client { get; } =
            new HttpClient(new HttpClientHandler
            {
                AllowAutoRedirect = true,
                AutomaticDecompression = DecompressionMethods.All,
            })
            { Timeout = TimeSpan.FromSeconds(20) };

        [GeneratedRegex("<head[^>]*>", RegexOptions.IgnoreCase)]
        private static partial Regex HeadTagRegex();

        /// <summary>Inserts a &lt;base href&gt; for <paramref name="finalUri"/> right after the &lt;head&gt; tag, or at the start when there is none.</summary>
        public static string InjectBaseHref(string html, Uri finalUri)
        {
            // GetLeftPart(Path) drops the query and fragment, so relative links resolve against
            // the page path.
            var baseTag = "<base href=\"" + finalUri.GetLeftPart(UriPartial.Path) + "\">";
            // Only the first head tag is used; since "<head[^>]*>" also matches "<header>", a page
            // with no head gets the base tag after its first header tag.
            var match = HeadTagRegex().Match(html);
            if (match.Success)
                return html.Insert(match.Index + match.Length, baseTag);
            // With no head tag at all the base tag goes before everything, doctype included.
            return baseTag + html;
        }
    }
}
