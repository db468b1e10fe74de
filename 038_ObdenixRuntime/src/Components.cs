/*
 * Builds the web portal's HTML pages from per-component HTML, CSS and JS files loaded from disk.
 * Each page's Build loads its own template through PageHelper.FetchComponentInfo and renders any
 * child components. It then maps placeholder keys to HTML fragments and fills them in with
 * ReplaceTemplatingStrings, with the merged styles and scripts inserted through the CSSINLINE and
 * JSINLINE keys. The overview page nests Sidemenu and Content. Content in turn gathers screenshot,
 * global functions, variables, files and variable list parts, showing the screenshot and data
 * parts only when the user's Role allows them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Obdenix.Common;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Holds the three text parts of one component; the setters are public so callers such as
    /// Content.Render can replace a fetched template's parts with merged results.
    /// </summary>
    internal class ComponentInfo
    {
        public string Html { get; set; }
        public string Css { get; set; }
        public string Js { get; set; }
        
        internal ComponentInfo(string html, string css, string js)
        {
            Html = html;
            Css = css;
            Js = js;
        }
    }

    internal class Content : Component
    {
        private readonly string _userName;
        private readonly Role _userRole;

        internal Content(string userName, Role role)
        {
            _userName = userName;
            _userRole = role;
        }
        
        public string GetName()
        {
            return "content";
        }

        /// <summary>
        /// Every child part is rendered before any role check, so hidden parts are still built and
        /// then discarded.
        /// </summary>
        public ComponentInfo Render()
        {
            var boxName = Network.GetHostName();
            
            var screenshotProcessor = new Screenshot();
            var screenshotInfo = screenshotProcessor.Render();
            
            var globalFunctionsProcessor = new Runtime.Management.WebPortal.GlobalFunctions();
            var globalFunctionInfo = globalFunctionsProcessor.Render();
            
            var variablesProcessor = new Runtime.Management.WebPortal.Variables(_userName, _userRole);
            var variablesInfo = variablesProcessor.Render();

            var filesProcessor = new Runtime.Management.WebPortal.Files(_userName, _userRole);
            var filesInfo = filesProcessor.Render();

            var variableListProcessor = new VariableList(_userName, _userRole);
            var variableListInfo = variableListProcessor.Render();

            var contentInfo = PageHelper.FetchComponentInfo(GetName());

            var variablesTable = new Dictionary<string, string>();

            var assetFileCss = new List<string>();
            var assetFileJs = new List<string>();

            // Hidden parts default to empty so their placeholder is still replaced with nothing
            // rather than left as a raw marker in the page.
            var concreteScreenshotHtml = string.Empty;
            var concreteGlobalFunctionsListHtml = string.Empty;
            var concreteVariablesHtml = string.Empty;
            var concreteVariableListHtml = string.Empty;

            // Screenshot assets are added whenever the role allows it, without the empty-HTML
            // check used for the read-data parts below.
            if (_userRole.CanTakeScreenshot)
            {
                concreteScreenshotHtml = screenshotInfo.Html;

                assetFileJs.Add(screenshotInfo.Js);
                assetFileCss.Add(screenshotInfo.Css);
            }

            if (_userRole.CanReadData)
            {
                concreteGlobalFunctionsListHtml = globalFunctionInfo.Html;

                // Assets are included only for parts that produced HTML, so an empty part adds no
                // script or style to the merged output.
                if (concreteGlobalFunctionsListHtml != "")
                {
                    assetFileJs.Add(globalFunctionInfo.Js);
                    assetFileCss.Add(globalFunctionInfo.Css);
                }

                concreteVariablesHtml = variablesInfo.Html;

                if (concreteVariablesHtml != "")
                {
                    assetFileJs.Add(variablesInfo.Js);
                    assetFileCss.Add(variablesInfo.Css);
                }

                concreteVariableListHtml = variableListInfo.Html;

                if (concreteVariableListHtml != "")
                {
                    assetFileJs.Add(variableListInfo.Js);
                    assetFileCss.Add(variableListInfo.Css);
                }
            }

            // Dictionary.Add throws on a duplicate key, so each placeholder name may be added only
            // once.
            variablesTable.Add("BOXNAME", boxName);

            variablesTable.Add("SCREENSHOT", concreteScreenshotHtml);

            variablesTable.Add("GLOBAL_FUNCTIONS", concreteGlobalFunctionsListHtml);
            variablesTable.Add("VARIABLES", concreteVariablesHtml);
            // The files part is added with no role check here, so its HTML and assets are present
            // for every role.
            variablesTable.Add("FILES", filesInfo.Html);
            variablesTable.Add("VARIABLE_LIST", concreteVariableListHtml);

            // The content template's own CSS and JS come after the child parts. For example, with
            // only the screenshot and variables parts allowed, the order is screenshot, variables,
            // content, files.
            assetFileCss.AddRange(new[] { contentInfo.Css, filesInfo.Css });
            var cssAssetContent = PageHelper.CombineAssetFiles(assetFileCss);

            assetFileJs.AddRange(new[] { contentInfo.Js, filesInfo.Js });
            var jsAssetContent = PageHelper.CombineAssetFiles(assetFileJs);

            // contentInfo is a fresh object from FetchComponentInfo, so overwriting its parts
            // below changes nothing that other callers hold.
            var replacedSidemenuHtml = PageHelper.ReplaceTemplatingStrings(contentInfo.Html, variablesTable);

            contentInfo.Html = replacedSidemenuHtml;
            contentInfo.Css = cssAssetContent;
            contentInfo.Js = jsAssetContent;

            return contentInfo;
        }
    }

    internal class GeneralPage : Page
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Message { get; set; }

        internal GeneralPage() : base()
        {
        }

        /// <summary>
        /// Each element ends with AppendLine's environment newline, and a null property
        /// interpolates as an empty string, giving an empty element.
        /// </summary>
        private string GetMessageBox()
        {
            var messageBox = new System.Text.StringBuilder();

            messageBox.AppendLine($"<h1 class=\"title\">{Title}</h1>");
            messageBox.AppendLine("<div class=\"spacer-vertical-16\"></div>");
            messageBox.AppendLine($"<span class=\"subtitle\">{Subtitle}</span>");
            messageBox.AppendLine($"<span class=\"message\">{Message}</span>");

            return messageBox.ToString();
        }

        /// <summary>
        /// rtPage is not read; the page needs only its own template plus the message box.
        /// </summary>
        public string Build(RuntimePage rtPage)
        {
            var generalPage = PageHelper.FetchComponentInfo("general-page");

            var cssAssetContent = PageHelper.CombineAssetFiles(new List<string>() { generalPage.Css });
            var jsAssetContent = PageHelper.CombineAssetFiles(new List<string>() { generalPage.Js });

            var variablesTable = new Dictionary<string, string>();

            variablesTable.Add("MESSAGEBOX", GetMessageBox());
            
            variablesTable.Add("CSSINLINE", cssAssetContent);
            variablesTable.Add("JSINLINE", jsAssetContent);
            
            var completelyBuildGeneralPage = PageHelper.ReplaceTemplatingStrings(generalPage.Html, variablesTable);
         
            return completelyBuildGeneralPage;
        }
    }

    internal class LoginPage : Page
    {
        public string ErrorMessage { get; set; }

        internal LoginPage() : base()
        {
        }

        /// <summary>
        /// Wraps the text in an error box followed by a spacer div, so the gap below appears only
        /// when an error is shown.
        /// </summary>
        private string RenderErrorMessage(string errorMessage)
        {
            var errorText = new System.Text.StringBuilder();
            errorText.Append("<div class=\"error-box\">");
            errorText.Append($"<span class=\"error-text\">{errorMessage}</span>");
            errorText.Append("</div>");

            errorText.Append("<div class=\"spacer-vertical-24\"></div>");

            return errorText.ToString();
        }
        
        public string Build(RuntimePage rtPage)
        {
            var boxname = Network.GetHostName();
            // Null and empty both yield no error box, so the ERRORMESSAGE marker is replaced with
            // nothing.
            var errorHtml = string.IsNullOrEmpty(ErrorMessage) ? string.Empty : RenderErrorMessage(ErrorMessage);

            var loginpage = PageHelper.FetchComponentInfo("login-page");

            var cssAssetContent = PageHelper.CombineAssetFiles(new List<string>() { loginpage.Css });
            var jsAssetContent = PageHelper.CombineAssetFiles(new List<string>() { loginpage.Js });

            var variablesTable = new Dictionary<string, string>();

            variablesTable.Add("BOXNAME", boxname);
            variablesTable.Add("ERRORMESSAGE", errorHtml);
            
            variablesTable.Add("CSSINLINE", cssAssetContent);
            variablesTable.Add("JSINLINE", jsAssetContent);
            
            var completelyBuildLoginPage = PageHelper.ReplaceTemplatingStrings(loginpage.Html, variablesTable);
         
            return completelyBuildLoginPage;
        }

    }
    
    internal class OverviewPage : Page
    {
        private readonly string _userName;
        private readonly Role _userRole;
        
        internal OverviewPage(string userName, Role role) : base()
        {
            _userName = userName;
            _userRole = role;
        }

        /// <summary>
        /// The merged CSS and JS follow list order: side menu, then overview template, then
        /// content.
        /// </summary>
        public string Build(RuntimePage rtPage)
        {
            var contentPage = PageHelper.FetchComponentInfo("overview-page");
            var sideMenu = new Sidemenu(_userName, _userRole).Render();
            var content = new Content(_userName, _userRole).Render();

            var cssAssetContent = PageHelper.CombineAssetFiles(new List<string>() { sideMenu.Css, contentPage.Css, content.Css });
            var jsAssetContent = PageHelper.CombineAssetFiles(new List<string>() { sideMenu.Js, contentPage.Js, content.Js });

            var variablesTable = new Dictionary<string, string>();
            variablesTable.Add("SIDEMENU", sideMenu.Html);
            variablesTable.Add("CONTENT", content.Html);

            variablesTable.Add("CSSINLINE", cssAssetContent);
            variablesTable.Add("JSINLINE", jsAssetContent);

            var combinedContentHtml = PageHelper.ReplaceTemplatingStrings(contentPage.Html, variablesTable);

            return combinedContentHtml;
        }
    }
    
    internal static class PageHelper
    {
        /// <summary>
        /// Resolved once, when the class is first used, relative to the application's base
        /// directory; the backslashes are kept as part of the combined segment.
        /// </summary>
        private static readonly string _basePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Management\\WebPortal\\PortalAssets");

        /// <summary>
        /// The name is lowercased and mapped to three files. For example, "Content" becomes
        /// html\content.html, css\content.css and js\content.js under _basePath. File.ReadAllText
        /// throws if any of them is missing, so every component needs all three files, even empty
        /// ones.
        /// </summary>
        public static ComponentInfo FetchComponentInfo(string componentName)
        {
            var basedComponentName = componentName.ToLower();

            var htmlPath = Path.Combine(_basePath, $"html\\{basedComponentName}.html");
            var cssPath = Path.Combine(_basePath, $"css\\{basedComponentName}.css");
            var jsPath = Path.Combine(_basePath, $"js\\{basedComponentName}.js");

            var componentHtml = File.ReadAllText(htmlPath);
            var style = File.ReadAllText(cssPath);
            var script = File.ReadAllText(jsPath);

            return new ComponentInfo(componentHtml, style, script);
        }

        /// <summary>
        /// Each entry is preceded by a newline, so "a" and "b" give "\na\nb". An empty list gives
        /// an empty string, and a null entry appends nothing.
        /// </summary>
        public static string CombineAssetFiles(List<string> assetFiles)
        {
            var assetContent = new System.Text.StringBuilder();

            foreach (var assetFile in assetFiles)
            {
                assetContent.Append("\n");
                assetContent.Append(assetFile);
            }

            return assetContent.ToString();
        }

        /// <summary>
        /// Keys are uppercased to build the marker, so the key "boxname" matches
        /// ___###![BOXNAME]*###___. Every occurrence is replaced, and a null value removes the
        /// marker. Replacements run over the running text in dictionary order, so a value that
        /// contains a later key's marker gets that marker replaced too.
        /// </summary>
        public static string ReplaceTemplatingStrings(string baseText, Dictionary<string, string> insertionTable)
        {
            foreach (var insertionTableEntry in insertionTable)
            {
                var keyText = "___###![" + insertionTableEntry.Key.ToUpper() + "]*###___";

                baseText = baseText.Replace(keyText, insertionTableEntry.Value);
            }

            return baseText;
        }
    }

    internal class Screenshot : Component
    {
        internal Screenshot()
        {
        }

        public string GetName()
        {
            return "screenshot";
        }

        /// <summary>
        /// Returns the screenshot template files as loaded, with no placeholders filled.
        /// </summary>
        public ComponentInfo Render()
        {
            return PageHelper.FetchComponentInfo(GetName());
        }
    }
}
