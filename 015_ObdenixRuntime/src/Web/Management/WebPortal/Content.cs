/*
 * Renders the main content area of the overview page for a named box. It loads the "content"
 * template and renders the global-function, variable and variable-list components. It puts their
 * markup into its placeholders and appends their styles and scripts after its own. Everything
 * comes back as one ComponentInfo for OverviewPage to embed.
 */
using System.Collections.Generic;
using System.Net;

namespace Obdenix.Runtime.Web.Management.WebPortal
{
    internal sealed class Content : Component
    {
        private readonly string _boxName;
        private readonly bool _canWriteData;
        private readonly Obdenix.Runtime.Web.Core.BoardRuntime _runtime;

        internal Content(
            string boxName,
            bool canWriteData,
            Obdenix.Runtime.Web.Core.BoardRuntime runtime)
        {
            // A null box name is stored as empty, so the BOXNAME placeholder is always filled with
            // text.
            _boxName = boxName ?? string.Empty;
            _canWriteData = canWriteData;
            _runtime = runtime;
        }

        public string GetName()
        {
            return "content";
        }

        public ComponentInfo Render()
        {
            var componentInfo = PageHelper.FetchComponentInfo(GetName());

            // The screenshot and files placeholders are filled with empty strings, which blanks
            // them in the output.
            string screenshot = string.Empty;
            var globalFunctionsInfo = new GlobalFunctions(_runtime).Render();
            var variablesInfo = new Variables(_canWriteData).Render();
            string files = string.Empty;
            var variableListInfo = new VariableList(_canWriteData).Render();

            var insertionDict = new Dictionary<string, string>
            {
                { "BOXNAME", WebUtility.HtmlEncode(_boxName) },
                { "SCREENSHOT", screenshot },
                { "GLOBAL_FUNCTIONS", globalFunctionsInfo.Html },
                { "VARIABLES", variablesInfo.Html },
                { "FILES", files },
                { "VARIABLE_LIST", variableListInfo.Html }
            };

            // The nested components bring the scripts and styles that their markup uses.
            var cssList = new List<string>() { componentInfo.Css, globalFunctionsInfo.Css, variablesInfo.Css, variableListInfo.Css };
            var jsList = new List<string>() { componentInfo.Js, globalFunctionsInfo.Js, variablesInfo.Js, variableListInfo.Js };

            // Placeholders are filled first, and then the assets are combined. The combined text
            // holds this component's own CSS or JS first, followed by the nested ones in the order
            // listed.
            componentInfo.Html = PageHelper.ReplaceTemplatingStrings(componentInfo.Html, insertionDict);
            componentInfo.Css = PageHelper.CombineAssetFiles(cssList);
            componentInfo.Js = PageHelper.CombineAssetFiles(jsList);

            return componentInfo;
        }
    }
}
