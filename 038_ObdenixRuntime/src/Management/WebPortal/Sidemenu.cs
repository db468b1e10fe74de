using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Renders the "sidemenu" portal fragment: the box name, the signed-in user, the user's role and the
    /// installed visualizations; one that is not running gets an activate button when the user may
    /// manage visualizations (the template's script posts it to /api/activate).
    /// </summary>
    internal class Sidemenu : Component
    {
        private readonly string _userName;
        private readonly Role _userRole;

        internal Sidemenu(string userName, Role userRole)
        {
            _userName = userName;
            _userRole = userRole;
        }

        public string GetName()
            => "sidemenu";

        private string GetBoards()
        {
            var builder = new StringBuilder();

            foreach (var obdenix in RuntimePage.Current.RuntimeConfiguration.Obdenixs)
            {
                var id = WebUtility.HtmlEncode(obdenix.ID);
                var isActive = RuntimePage.Current.IsObdenixActivated(obdenix.ID);
                builder.Append($"<div class=\"sidemenu-board{(isActive ? " active" : string.Empty)}\" data-id=\"{id}\">");
                builder.Append($"<span class=\"sidemenu-board-title\">{WebUtility.HtmlEncode(string.IsNullOrEmpty(obdenix.Title) ? obdenix.ID : obdenix.Title)}</span>");
                if (_userRole?.CanManageVisualizations == true && !isActive)
                {
                    builder.Append($"<button class=\"sidemenu-board-activate\" onclick=\"activateBoard('{id}')\">Activate</button>");
                }
                builder.Append("</div>");
            }

            return builder.ToString();
        }

        public ComponentInfo Render()
        {
            var fragment = PageHelper.FetchComponentInfo(GetName());
            fragment.Html = PageHelper.ReplaceTemplatingStrings(fragment.Html, new Dictionary<string, string>
            {
                { "BOXNAME", WebUtility.HtmlEncode(Network.GetHostName()) },
                { "USERNAME", WebUtility.HtmlEncode(_userName ?? string.Empty) },
                { "ROLE", WebUtility.HtmlEncode(_userRole?.Name ?? string.Empty) },
                { "BOARDS", GetBoards() },
            });
            return fragment;
        }
    }
}
