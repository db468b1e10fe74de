using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Obdenix.Runtime.Management.WebPortal
{
    /// <summary>
    /// Renders the "variables" portal fragment: one row per data variable that is not a list, with
    /// its type and current value; rows are editable when the user's role may write data.
    /// </summary>
    internal class Variables : Component
    {
        private readonly string _userName;
        private readonly Role _userRole;

        internal Variables(string userName, Role userRole)
        {
            _userName = userName;
            _userRole = userRole;
        }

        public string GetName()
            => "variables";

        private string GetVariables()
        {
            // Blocks on the async call with .Result; this method is synchronous.
            var variables = RuntimePage.Current.BrowseDataVariablesWithValuesAsync(ignoreLists: true).Result;
            if (variables == null || variables.Count == 0)
                return null;

            var sb = new StringBuilder();
            foreach (var variable in variables.OrderBy(v => v.Key, StringComparer.OrdinalIgnoreCase))
            {
                var name = WebUtility.HtmlEncode(variable.Key);
                sb.Append($"<div class=\"variable-row\" data-name=\"{name}\" data-writable=\"{(_userRole.CanWriteData ? "true" : "false")}\">");
                sb.Append($"<div class=\"variable-name\">{name}</div>");
                sb.Append($"<div class=\"variable-type\">{WebUtility.HtmlEncode(variable.Value.Item1)}</div>");
                sb.Append($"<div class=\"variable-value\">{WebUtility.HtmlEncode(variable.Value.Item2?.Value?.ToString() ?? string.Empty)}</div>");
                sb.Append("</div>");
            }

            return sb.ToString();
        }

        public ComponentInfo Render()
        {
            var fragment = PageHelper.FetchComponentInfo(GetName());
            // Null means there are no variables, which yields an empty fragment.
            var variables = GetVariables();
            fragment.Html = variables != null
                ? PageHelper.ReplaceTemplatingStrings(fragment.Html, new Dictionary<string, string> { { "VARIABLES", variables } })
                : string.Empty;
            return fragment;
        }
    }
}
