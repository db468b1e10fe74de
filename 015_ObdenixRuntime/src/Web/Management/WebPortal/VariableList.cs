using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Obdenix.Runtime.Web.Management.WebPortal
{
    /// <summary>
    /// Renders the "variable-list" portal fragment: one row per readable list of the running board with its
    /// item count.
    /// </summary>
    internal sealed class VariableList : Component
    {
        private readonly bool _canWriteData;

        internal VariableList(bool canWriteData)
        {
            _canWriteData = canWriteData;
        }

        public string GetName()
        {
            return "variable-list";
        }

        private string GetLists()
        {
            var lists = DataUpdateHelper.BrowseVariablesWithValues(RuntimeApplication.Current.Data, ignoreLists: false)
                .Where(v => v.Value.Item2 is ListElement)
                .OrderBy(v => v.Key, StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (lists.Count == 0)
                return null;

            var builder = new StringBuilder();
            foreach (var list in lists)
            {
                var name = WebUtility.HtmlEncode(list.Key);
                builder.Append($"<div class=\"variable-list-row\" data-name=\"{name}\" data-writable=\"{(_canWriteData && list.Value.Item2.CanWrite ? "true" : "false")}\">");
                builder.Append($"<div class=\"variable-list-name\">{name}</div>");
                builder.Append($"<div class=\"variable-list-count\">{((ListElement)list.Value.Item2).Items?.Count ?? 0}</div>");
                builder.Append("</div>");
            }

            return builder.ToString();
        }

        public ComponentInfo Render()
        {
            var componentInfo = PageHelper.FetchComponentInfo(GetName());
            var lists = GetLists();

            componentInfo.Html = lists != null
                ? PageHelper.ReplaceTemplatingStrings(componentInfo.Html, new Dictionary<string, string> { { "VARIABLE_LIST", lists } })
                : string.Empty;

            return componentInfo;
        }
    }
}
