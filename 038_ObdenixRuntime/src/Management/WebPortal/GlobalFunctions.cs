/*
 * Builds the HTML for the "global-functions" component: one coloured tile for each API function of
 * the current viewer engine, showing the function's name and parameter count. Clicking a tile
 * calls openGlobalFunctionModal with the encoded name. Render substitutes the tiles for the
 * GLOBAL_FUNCTIONS placeholder, or blanks the fragment when there are no functions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;

namespace Obdenix.Runtime.Management.WebPortal
{
    internal class GlobalFunctions : Component
    {
        public string GetName()
            => "global-functions";

        /// <summary>
        /// Index of the next palette entry. It is kept on the instance, so a later Render on the
        /// same object carries on the cycle where the previous one stopped.
        /// </summary>
        private int currentColorId;
        
        private string[] colors =
        [
            "#9E283B",
            "#9E8628",
            "#28779E",
            "#289E96",
            "#99451F",
            "#283B9E",
            "#289E45",
        ];

        private string NextColor()
        {
            var color = colors[currentColorId];
            // Wraps to the start after the last entry: with seven colours, index 6 returns
            // "#289E45" and resets the index to 0.
            currentColorId = currentColorId == colors.Length - 1 ? 0 : currentColorId + 1;
            return color;
        }
        
        private string GetGlobalFunctions()
        {
            var sb = new StringBuilder();
            // If the current page, engine or Obdenix object is null, the null-conditional chain
            // yields null and the method returns null.
            var apiFunctions = RuntimePage.Current?.ViewerEngine?.Obdenix?.FunctionScriptCollection.GetApiFunctions();
            
            if (apiFunctions == null || !apiFunctions.Any())
                return null;

            sb.Append("<div id=\"global-functions-container\">");
            
            foreach (var function in apiFunctions)
            {
                // The name is encoded twice for the onclick string literal inside the attribute,
                // and only HTML-encoded for the title text and data attribute.
                var jsName = WebUtility.HtmlEncode(JavaScriptEncoder.Default.Encode(function.Name ?? string.Empty));
                var htmlName = WebUtility.HtmlEncode(function.Name);
                sb.Append($"<div style=\"background-color: {NextColor()};\" class=\"global-functions-item\" onclick=\"openGlobalFunctionModal('{jsName}')\">");
                sb.Append("<div style=\"width: 100%;\">");
                sb.Append($"<div class=\"title\" data-function=\"{htmlName}\">{htmlName}</div>");
                sb.Append($"<div class=\"subtitle\">{function.Parameters.Count} parameters</div>");
                sb.Append("</div>");
                sb.Append("</div>");
            }
            
            sb.Append("</div>");

            return sb.ToString();
        }

        public ComponentInfo Render()
        {
            var fragment = PageHelper.FetchComponentInfo(GetName());
            var functionItems = GetGlobalFunctions();
            
            if (functionItems != null)
            {
                var vars = new Dictionary<string, string>
                {
                    { "GLOBAL_FUNCTIONS", functionItems }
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
