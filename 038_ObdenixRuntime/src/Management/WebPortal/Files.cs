/*
 * Builds the HTML for the "files" component: a sorted list of readable file resources, each shown
 * as a download link, with an upload button added where the user's role and the resource both
 * allow writing. Render loads the component's template fragment, asks GetFiles for the rows and
 * puts them in place of the FILES placeholder. GetFiles blocks on the asynchronous resource read
 * through .Result. The two static helpers encode each value for the exact place in the markup
 * where it ends up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;

namespace Obdenix.Runtime.Management.WebPortal
{
    internal class Files : Component
    {
        private readonly string _userName;
        private readonly Role _userRole;

        internal Files(string userName, Role userRole)
        {
            _userName = userName;
            _userRole = userRole;
        }

        public string GetName()
            => "files";

        /// <summary>
        /// JavaScript-encodes first, then HTML-encodes, because the value sits in a quoted
        /// JavaScript string inside an HTML attribute, and the browser HTML-decodes the attribute
        /// before the script parses it.
        /// </summary>
        private static string JsStringInAttribute(string value)
            => WebUtility.HtmlEncode(JavaScriptEncoder.Default.Encode(value ?? string.Empty));

        /// <summary>
        /// Percent-escapes the value for the query string, then HTML-encodes it because the URL
        /// sits inside an href attribute.
        /// </summary>
        private static string QueryValue(string value)
            => WebUtility.HtmlEncode(Uri.EscapeDataString(value ?? string.Empty));

        private string GetFiles()
        {
            var resources = RuntimePage.Current.ReadFileResourceListAsync().Result;
            var currentObdenix = RuntimePage.Current.RuntimeConfiguration.DefaultObdenix;
            
            // Null here makes Render blank the whole fragment. If resources exist but none can be
            // read, the loop adds nothing and an empty string is returned instead, so the template
            // is still shown with an empty list.
            if (resources == null || !resources.Any())
                return null;
            
            var sb = new StringBuilder();

            // Sorts on the third part returned by GetFileResourceParts, ignoring case, and the
            // same part is shown as the link text.
            foreach (var f in resources
                         .Where(f => f.CanRead)
                         .Select((FileResource f) => new
                         {
                             Resource = f,
                             Parts = ResourceUpdateHelper.GetFileResourceParts(f)
                         })
                         .OrderBy(f => f.Parts.Item3, StringComparer.OrdinalIgnoreCase))
            {
                var resource = f.Resource;
                var resourceName = f.Parts.Item3;

                sb.Append("<div class=\"file-row\">");
                // Separates the query pairs with &amp; because the link sits in HTML markup.
                sb.Append($"<div class=\"file-name\"><a target=\"_blank\" rel=\"noopener noreferrer\" href=\"./resourcedownload?id={QueryValue($"{currentObdenix}")}&amp;resid={QueryValue($"{resource.ID}")}\">{WebUtility.HtmlEncode(resourceName)}</a></div>");
                sb.Append("<div class=\"file-dropdown-icon\">");

                // The upload button needs both the role's CanSetResources and the resource's own
                // CanWrite; otherwise the icon container stays empty.
                if (_userRole.CanSetResources && resource.CanWrite)
                {
                    sb.Append("<div class=\"icon-wrapper\">");
                    // The extension is passed without its dot, so "report.csv" gives ".csv" and
                    // then "csv"; a name with no extension gives an empty string.
                    sb.Append($"<div class=\"icon-button\" onclick=\"uploadResource('{JsStringInAttribute($"{currentObdenix}")}', '{JsStringInAttribute($"{resource.ID}")}', '{JsStringInAttribute(Path.GetExtension(resourceName)?.Replace(".", string.Empty))}')\">");
                    sb.Append("<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-upload\" viewBox=\"0 0 16 16\"><path d=\"M.5 9.9a.5.5 0 0 1 .5.5v2.5a1 1 0 0 0 1 1h12a1 1 0 0 0 1-1v-2.5a.5.5 0 0 1 1 0v2.5a2 2 0 0 1-2 2H2a2 2 0 0 1-2-2v-2.5a.5.5 0 0 1 .5-.5z\"/><path d=\"M7.646 1.146a.5.5 0 0 1 .708 0l3 3a.5.5 0 0 1-.708.708L8.5 2.707V11.5a.5.5 0 0 1-1 0V2.707L5.354 4.854a.5.5 0 1 1-.708-.708l3-3z\"/></svg>");
                    sb.Append("</div>");
                    sb.Append("</div>");
                }

                sb.Append("</div>");
                sb.Append("</div>");
            }

            return sb.ToString();
        }

        public ComponentInfo Render()
        {
            var fragment = PageHelper.FetchComponentInfo(GetName());
            var files = GetFiles();

            if (files != null)
            {
                var vars = new Dictionary<string, string>
                {
                    { "FILES", files }
                };

                var html = PageHelper.ReplaceTemplatingStrings(fragment.Html, vars);

                fragment.Html = html;
            }
            else
            {
                fragment.Html = string.Empty;
            }

            return fragment;
        }
    }
}
