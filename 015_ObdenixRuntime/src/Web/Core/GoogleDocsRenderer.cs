using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;
using Obdenix.Common;

namespace Obdenix.Runtime.Web.Core
{
    /// <summary>
    /// Renders a <c>ObdenixGoogleDocs</c> control on the web runtime by pulling its content live through
    /// the Google APIs.
    /// </summary>
    public static partial class GoogleDocsRenderer
    {
        /// <summary>The file name and line of the caller, trimmed off an exception's stack trace.</summary>
        [GeneratedRegex(" in .+?:line \\d+")]
        private static partial Regex StackFileInfoRegex();

        /// <summary>
        /// Returns a full HTML document for the control, ready to load into an iframe.
        /// </summary>
        public static async Task<string> RenderHtmlAsync(XElement definition, string controlId, CancellationToken cancellationToken)
        {
            // Every failure, including cancellation, is turned into an HTML error page instead of
            // propagating.
            try
            {
                var html = await FetchDocumentHtmlAsync(definition, controlId, cancellationToken);
                return html;
            }
            catch (Exception exception)
            {
                return BuildErrorHtml(exception);
            }
        }

        /// <summary>
        /// Look up the control in the design XML, check its additional data and make a call to google api to get it to
        /// the control.
        /// </summary>
        private static async Task<string> FetchDocumentHtmlAsync(XElement definition, string controlId, CancellationToken cancellationToken)
        {
            // The element name is matched on its local name only, so any XML namespace is ignored.
            // The ID match is case-sensitive, and the first match wins. If there is no match, both
            // attributes read as empty and the check below throws.
            var control = definition.Descendants().FirstOrDefault(e => e.Name.LocalName.Equals("ObdenixGoogleDocs", StringComparison.Ordinal) && string.Equals((string)e.Attribute("ID"), controlId, StringComparison.Ordinal));
            // Strip a leading '/' from the file details.
            var fileDetails = ((string)control?.Attribute("FileDetails") ?? string.Empty).TrimStart('/');
            var refreshToken = (string)control?.Attribute("RefreshToken") ?? string.Empty;
            if (string.IsNullOrWhiteSpace(fileDetails) || string.IsNullOrWhiteSpace(refreshToken))
            {
                throw new MessageException("No file or no access token set.");
            }

            // FileDetails holds JSON. If mimeType is absent, it reads as null and ends in the
            // generic "file type" message.
            dynamic file = JsonConvert.DeserializeObject(fileDetails);
            string mimeType = file.mimeType;
            if (string.Equals(mimeType, "application/vnd.google-apps.document", StringComparison.Ordinal))
            {
                var googleHelper = new GoogleHelper();

                // The whole FileDetails JSON is passed on, not just an ID.
                var html = await googleHelper.GetHtmlFromDoc(refreshToken, fileDetails, cancellationToken);

                return html;
            }

            var document = string.Equals(mimeType, "application/vnd.google-apps.spreadsheet", StringComparison.Ordinal) ? "Google Sheets" :
                string.Equals(mimeType, "application/vnd.google-apps.presentation", StringComparison.Ordinal) ? "Google Slides" :
                $"file type '{mimeType}'";
            // The text is HTML-encoded because mimeType comes from design data.
            return WrapBody(WebUtility.HtmlEncode($"{document} is not yet supported on this runtime."));
        }

        private static string BuildErrorHtml(Exception exception)
        {
            // Remove the file and line information from the stack trace
            var message = StackFileInfoRegex().Replace(exception.ToString(), string.Empty);

            return WrapBody(WebUtility.HtmlEncode(message));
        }

        private static string WrapBody(string body)
        {
            // Blank lines surround the body only for readability; the caller embeds the result in
            // an iframe.
            const string openingElements = "<!DOCTYPE html><html lang = \"en\"><head><meta charset = \"utf-8\"/><title></title></head><body>";
            return $"{openingElements}\r\n\r\n{body}\r\n\r\n</body></html>";
        }
    }
}
