using System.Collections.Generic;
using System.Net;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Renders the "sidemenu" portal fragment: the box name, the signed-in user and the user's role.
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

        public ComponentInfo Render()
        {
            var fragment = PageHelper.FetchComponentInfo(GetName());
            fragment.Html = PageHelper.ReplaceTemplatingStrings(fragment.Html, new Dictionary<string, string>
            {
                { "BOXNAME", WebUtility.HtmlEncode(Network.GetHostName()) },
                { "USERNAME", WebUtility.HtmlEncode(_userName ?? string.Empty) },
                { "ROLE", WebUtility.HtmlEncode(_userRole?.Name ?? string.Empty) },
            });
            return fragment;
        }
    }
}
