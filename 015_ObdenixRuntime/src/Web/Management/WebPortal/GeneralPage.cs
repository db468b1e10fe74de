/*
 * Builds a complete standalone page that shows a title, a subtitle and a message. Build loads the
 * "general-page" template, creates the message markup from the three properties, and inlines the
 * template's own CSS and JS through the CSSINLINE and JSINLINE placeholders.
 */
using System.Collections.Generic;
using System.Text;
using Obdenix.Runtime.Web;

namespace Obdenix.Runtime.Web.Management.WebPortal
{
    internal sealed class GeneralPage : Page
    {
        /// <summary>
        /// Each of these defaults to empty and is inserted into the markup verbatim, without HTML
        /// encoding.
        /// </summary>
        public string Title { get; set; } = string.Empty;
        public string Subtitle { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;

        internal GeneralPage()
        {
        }

        private string GetMessageBox()
        {
            var builder = new StringBuilder();

            builder.AppendLine($"<h1 class=\"title\">{Title}</h1>");
            builder.AppendLine("<div class=\"spacer-vertical-16\"></div>");
            builder.AppendLine($"<span class=\"subtitle\">{Subtitle}</span>");
            builder.AppendLine($"<span class=\"message\">{Message}</span>");

            return builder.ToString();
        }

        public string Build()
        {
            var componentInfo = PageHelper.FetchComponentInfo("general-page");
            var cssList = new List<string>() { componentInfo.Css };
            var jsList = new List<string>() { componentInfo.Js };

            // With a single entry, the combined text is that asset preceded by a newline.
            var cssFile = PageHelper.CombineAssetFiles(cssList);
            var jsFile = PageHelper.CombineAssetFiles(jsList);

            var insertionDict = new Dictionary<string, string>
            {
                { "MESSAGEBOX", GetMessageBox() },
                { "CSSINLINE", cssFile },
                { "JSINLINE", jsFile }
            };

            return PageHelper.ReplaceTemplatingStrings(componentInfo.Html, insertionDict);
        }
    }
}
