using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Renders the "variable-list" portal fragment: one row per list variable with its item count.
    /// </summary>
    internal class VariableList : Component
    {
        private readonly string _userName;
        private readonly Role _userRole;

        internal VariableList(string userName, Role userRole)
        {
            _userName = userName;
            _userRole = userRole;
        }

        public string GetName()
            => "variable-list";

        private string GetLists()
        {
            var lists = RuntimePage.Current.BrowseDataVariablesWithValuesAsync(ignoreLists: false).Result
                .Where(v => v.Value.Item2 is ListElement)
                .OrderBy(v => v.Key, StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (lists.Count == 0)
                return null;

            var sb = new StringBuilder();
            foreach (var list in lists)
            {
                var name = WebUtility.HtmlEncode(list.Key);
                sb.Append($"<div class=\"variable-list-row\" data-name=\"{name}\">");
                sb.Append($"<div class=\"variable-list-name\">{name}</div>");
                sb.Append($"<div class=\"variable-list-count\">{((ListElement)list.Value.Item2).Items?.Count ?? 0}</div>");
                sb.Append("</div>");
            }

            return sb.ToString();
        }

        public ComponentInfo Render()
        {
            var fragment = PageHelper.FetchComponentInfo(GetName());
            var lists = GetLists();
            fragment.Html = lists != null
                ? PageHelper.ReplaceTemplatingStrings(fragment.Html, new Dictionary<string, string> { { "VARIABLE_LIST", lists } })
                : string.Empty;
            return fragment;
        }
    }
}
