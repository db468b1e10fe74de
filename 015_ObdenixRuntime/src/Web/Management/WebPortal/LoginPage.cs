/*
 * Builds the full login page for a box. Build loads the "login-page" template, fills in the
 * encoded box name and an optional error box, and inlines the template's CSS and JS.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;
using Obdenix.Runtime.Web;

namespace Obdenix.Runtime.Web.Management.WebPortal
{
    internal sealed class LoginPage : Page
    {
        private readonly string _boxName;

        /// <summary>
        /// Set this before calling Build to show an error; when it is empty, the ERRORMESSAGE
        /// placeholder is left blank.
        /// </summary>
        public string ErrorMessage { get; set; } = string.Empty;

        internal LoginPage(string boxName)
        {
            // A null box name becomes empty, so BOXNAME is filled with an empty string.
            _boxName = boxName ?? string.Empty;
        }

        private static string RenderErrorMessage(string errorMessage)
        {
            var builder = new StringBuilder();

            builder.Append("<div class=\"error-box\">");
            // The message is HTML-encoded, so it shows as plain text even if it contains markup
            // characters.
            builder.Append($"<span class=\"error-text\">{WebUtility.HtmlEncode(errorMessage)}</span>");
            builder.Append("</div>");
            builder.Append("<div class=\"spacer-vertical-24\"></div>");

            return builder.ToString();
        }

        public string Build()
        {
            var errorMessage = string.IsNullOrEmpty(ErrorMessage) ? string.Empty : RenderErrorMessage(ErrorMessage);

            var componentInfo = PageHelper.FetchComponentInfo("login-page");
            var cssList = new List<string>() { componentInfo.Css };
            var jsList = new List<string>() { componentInfo.Js };

            var cssFile = PageHelper.CombineAssetFiles(cssList);
            var jsFile = PageHelper.CombineAssetFiles(jsList);

            var insertionDict = new Dictionary<string, string>
            {
                { "BOXNAME", WebUtility.HtmlEncode(_boxName) },
                { "ERRORMESSAGE", errorMessage },
                { "CSSINLINE", cssFile },
                { "JSINLINE", jsFile }
            };

            return PageHelper.ReplaceTemplatingStrings(componentInfo.Html, insertionDict);
        }
    }
}
