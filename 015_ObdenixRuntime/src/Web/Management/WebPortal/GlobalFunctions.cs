/*
 * Renders tiles for the global functions listed by a BoardRuntime. GetGlobalFunctions turns the
 * "functions" array from the runtime's script list into colored, clickable tiles. Render puts
 * those tiles into the "global-functions" template, or blanks the markup when there is nothing to
 * show. The color index belongs to the instance, so each new instance starts again at the first
 * color.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime.Web.Management.WebPortal
{
    internal sealed class GlobalFunctions : Component
    {
        private readonly Obdenix.Runtime.Web.Core.BoardRuntime _runtime;
        private int _currentColorId = 0;
        private static readonly string[] _colors = new string[]
        {
            "#9E283B", // red
            "#9E8628", // yellow
            "#28779E", // blue
            "#289E96", // turquoise
            "#99451F", // orange
            "#283B9E", // dark blue
            "#289E45"  // green
        };

        internal GlobalFunctions(Obdenix.Runtime.Web.Core.BoardRuntime runtime)
        {
            _runtime = runtime;
        }

        public string GetName()
        {
            return "global-functions";
        }

        private string NextColor()
        {
            string color = _colors[_currentColorId];
            // After the last color the index wraps to the first. With seven colors, the eighth
            // tile gets index 0 again.
            _currentColorId = (_currentColorId == _colors.Length - 1) ? 0 : _currentColorId + 1;

            return color;
        }

        private string GetGlobalFunctions()
        {
            // A missing runtime and an empty or absent functions array both return null, which
            // Render turns into empty markup.
            if (_runtime == null)
                return null;

            // The script list is converted to JSON so that it can be read by field name. Entries
            // in the array that are not objects are skipped below.
            var scriptsJObject = JObject.FromObject(_runtime.ListScripts());
            var functionsJArray = scriptsJObject["functions"] as JArray;

            if (functionsJArray == null || functionsJArray.Count == 0)
                return null;

            var builder = new StringBuilder();

            builder.Append("<div id=\"global-functions-container\">");

            foreach (JObject function in functionsJArray.OfType<JObject>())
            {
                string functionName = (string)function["name"] ?? string.Empty;
                // A function without a "parameters" array is shown with 0 parameters.
                int parameterCount = (function["parameters"] as JArray)?.Count ?? 0;
                string functionNameHtml = WebUtility.HtmlEncode(functionName);
                // The name sits inside a JavaScript string literal within an HTML attribute, so it
                // is first JavaScript-escaped and then HTML-encoded. The browser removes the HTML
                // layer before it runs the script.
                string functionNameScript = WebUtility.HtmlEncode(JavaScriptEncoder.Default.Encode(functionName));

                builder.Append($"<div style=\"background-color: {NextColor()};\" class=\"global-functions-item\" onclick=\"openGlobalFunctionModal('{functionNameScript}')\">");
                builder.Append("<div style=\"width: 100%;\">");
                builder.Append($"<div class=\"title\" data-function=\"{functionNameHtml}\">{functionNameHtml}</div>");
                builder.Append($"<div class=\"subtitle\">{parameterCount} parameters</div>");
                builder.Append("</div>");
                builder.Append("</div>");
            }

            builder.Append("</div>");

            return builder.ToString();
        }

        public ComponentInfo Render()
        {
            var componentInfo = PageHelper.FetchComponentInfo(GetName());
            var globalFunctions = GetGlobalFunctions();

            if (globalFunctions != null)
            {
                var insertionDict = new Dictionary<string, string>()
                {
                    { "GLOBAL_FUNCTIONS", globalFunctions }
                };

                componentInfo.Html = PageHelper.ReplaceTemplatingStrings(componentInfo.Html, insertionDict);
            }
            else
            {
                // CSS and JS are still returned, so the parent's combined assets are the same
                // whether or not any functions exist.
                componentInfo.Html = string.Empty;
            }

            return componentInfo;
        }
    }
}
