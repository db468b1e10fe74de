using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Obdenix.Runtime.Web.Management.WebPortal
{
    /// <summary>
    /// Renders the "sidemenu" portal fragment: the box name, the signed-in user and the installed boards; a
    /// board that is not running gets an activate button when the user may manage visualizations.
    /// </summary>
    internal sealed class Sidemenu : Component
    {
        private readonly string _boxName;
        private readonly string _userName;
        private readonly bool _canManageVisualizations;
        private readonly IReadOnlyList<PortalBoard> _boards;

        internal Sidemenu(string boxName, string userName, bool canManageVisualizations, IReadOnlyList<PortalBoard> boards)
        {
            _boxName = boxName ?? string.Empty;
            _userName = userName ?? string.Empty;
            _canManageVisualizations = canManageVisualizations;
            _boards = boards;
        }

        public string GetName()
        {
            return "sidemenu";
        }

        private string GetBoards()
        {
            var builder = new StringBuilder();

            foreach (var board in _boards)
            {
                var id = WebUtility.HtmlEncode(board.Id);
                builder.Append($"<div class=\"sidemenu-board{(board.IsActive ? " active" : string.Empty)}\" data-id=\"{id}\">");
                builder.Append($"<span class=\"sidemenu-board-title\">{WebUtility.HtmlEncode(string.IsNullOrEmpty(board.Title) ? board.Id : board.Title)}</span>");
                if (_canManageVisualizations && !board.IsActive)
                {
                    builder.Append($"<button class=\"sidemenu-board-activate\" onclick=\"activateBoard('{id}')\">Activate</button>");
                }
                builder.Append("</div>");
            }

            return builder.ToString();
        }

        public ComponentInfo Render()
        {
            var componentInfo = PageHelper.FetchComponentInfo(GetName());

            componentInfo.Html = PageHelper.ReplaceTemplatingStrings(componentInfo.Html, new Dictionary<string, string>
            {
                { "BOXNAME", WebUtility.HtmlEncode(_boxName) },
                { "USERNAME", WebUtility.HtmlEncode(_userName) },
                { "BOARDS", GetBoards() }
            });

            return componentInfo;
        }
    }
}
