using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Obdenix.Runtime.Web.Management.WebPortal
{
    /// <summary>
    /// Renders the "variables" portal fragment: one row per readable data element of the running board that is
    /// not a list, with its type and current value; rows are editable when the user may write data.
    /// </summary>
    internal sealed class Variables : Component
    {
        private readonly bool _canWriteData;

        internal Variables(bool canWriteData)
        {
            _canWriteData = canWriteData;
        }

        public string GetName()
        {
            return "variables";
        }

        private string GetVariables()
        {
            // No running board, or one without variables, yields an empty fragment.
            var variables = DataUpdateHelper.BrowseVariablesWithValues(RuntimeApplication.Current.Data, ignoreLists: true);
            if (variables.Count == 0)
                return null;

            var builder = new StringBuilder();
            foreach (var variable in variables.OrderBy(v => v.Key, StringComparer.OrdinalIgnoreCase))
            {
                var name = WebUtility.HtmlEncode(variable.Key);
                builder.Append($"<div class=\"variable-row\" data-name=\"{name}\" data-writable=\"{(_canWriteData && variable.Value.Item2.CanWrite ? "true" : "false")}\">");
                builder.Append($"<div class=\"variable-name\">{name}</div>");
                builder.Append($"<div class=\"variable-type\">{WebUtility.HtmlEncode(variable.Value.Item1)}</div>");
                builder.Append($"<div class=\"variable-value\">{WebUtility.HtmlEncode(variable.Value.Item2.Value?.ToString() ?? string.Empty)}</div>");
                builder.Append("</div>");
            }

            return builder.ToString();
        }

        public ComponentInfo Render()
        {
            var componentInfo = PageHelper.FetchComponentInfo(GetName());
            var variables = GetVariables();

            componentInfo.Html = variables != null
                ? PageHelper.ReplaceTemplatingStrings(componentInfo.Html, new Dictionary<string, string> { { "VARIABLES", variables } })
                : string.Empty;

            return componentInfo;
        }
    }
}
