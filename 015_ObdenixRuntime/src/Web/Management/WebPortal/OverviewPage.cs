/*
 * Builds the full overview page from a side menu and a content area. Build loads the
 * "overview-page" template. It renders a Sidemenu with the box, the user, the visualization
 * permission and the boards, and a Content with the box, the write permission and the runtime. It
 * then inserts both components' HTML, plus the concatenated CSS and JS of all three, into the
 * template.
 */
using System;
using System.Collections.Generic;

namespace Obdenix.Runtime.Web.Management.WebPortal
{
    internal sealed class OverviewPage : Page
    {
        private readonly string _boxName;
        private readonly string _userName;
        private readonly bool _canManageVisualizations;
        private readonly bool _canWriteData;
        private readonly Obdenix.Runtime.Web.Core.BoardRuntime _runtime;
        private readonly IReadOnlyList<PortalBoard> _boards;

        internal OverviewPage(
            string boxName,
            string userName,
            bool canManageVisualizations,
            bool canWriteData,
            Obdenix.Runtime.Web.Core.BoardRuntime runtime,
            IReadOnlyList<PortalBoard> boards)
        {
            // Null names become empty strings and null boards become an empty list, so the nested
            // components never receive null for these.
            _boxName = boxName ?? string.Empty;
            _userName = userName ?? string.Empty;
            _canManageVisualizations = canManageVisualizations;
            _canWriteData = canWriteData;
            _runtime = runtime;
            _boards = boards ?? Array.Empty<PortalBoard>();
        }

        public string Build()
        {
            var overviewPageComponentInfo = PageHelper.FetchComponentInfo("overview-page");
            var sidemenuComponentInfo = new Sidemenu(_boxName, _userName, _canManageVisualizations, _boards).Render();
            var contentComponentInfo = new Content(_boxName, _canWriteData, _runtime).Render();

            // Assets are joined with the side menu first, then the page's own, then the content.
            // When two CSS rules of equal specificity conflict, the later one wins, so this order
            // decides which styles apply.
            var cssList = new List<string>() { sidemenuComponentInfo.Css, overviewPageComponentInfo.Css, contentComponentInfo.Css };
            var jsList = new List<string>() { sidemenuComponentInfo.Js, overviewPageComponentInfo.Js, contentComponentInfo.Js };

            var cssFile = PageHelper.CombineAssetFiles(cssList);
            var jsFile = PageHelper.CombineAssetFiles(jsList);

            var insertionDict = new Dictionary<string, string>
            {
                { "SIDEMENU", sidemenuComponentInfo.Html },
                { "CONTENT", contentComponentInfo.Html },
                { "CSSINLINE", cssFile },
                { "JSINLINE", jsFile }
            };

            return PageHelper.ReplaceTemplatingStrings(overviewPageComponentInfo.Html, insertionDict);
        }
    }
}
