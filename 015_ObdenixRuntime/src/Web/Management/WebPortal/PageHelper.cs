/*
 * Loads component templates from disk and fills in their placeholders. FetchComponentInfo reads
 * the HTML, CSS and JS files of a component. CombineAssetFiles joins several CSS or JS texts, and
 * ReplaceTemplatingStrings swaps placeholder tokens for values.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Obdenix.Runtime.Web.Management.WebPortal
{
    internal static class PageHelper
    {
        public static ComponentInfo FetchComponentInfo(string componentName)
        {
            // Names are lowercased, so "Login-Page" and "login-page" read the same files. All
            // three files must exist, because a missing one makes File.ReadAllText throw.
            string name = componentName.ToLowerInvariant();
            string htmlFilePath = System.IO.Path.Combine(_basePath, "html", name + ".html");
            string cssFilePath = System.IO.Path.Combine(_basePath, "css", name + ".css");
            string jsFilePath = System.IO.Path.Combine(_basePath, "js", name + ".js");

            string html = File.ReadAllText(htmlFilePath);
            string css = File.ReadAllText(cssFilePath);
            string js = File.ReadAllText(jsFilePath);

            return new ComponentInfo(html, css, js);
        }

        public static string CombineAssetFiles(List<string> assetFiles)
        {
            StringBuilder outfileBuilder = new StringBuilder();

            foreach(var assetFile in assetFiles)
            {
                // Each asset is preceded by a newline, so ["a","b"] gives "\na\nb" and an empty
                // list gives an empty string.
                outfileBuilder.Append('\n');
                outfileBuilder.Append(assetFile);
            }

            return outfileBuilder.ToString();
        }

        public static string ReplaceTemplatingStrings(string baseText, Dictionary<string, string> insertionTable)
        {
            foreach(var item in insertionTable)
            {
                // Keys are uppercased and wrapped in the marker, so the key "boxName" replaces
                // every ___###![BOXNAME]*###___. Markers with no matching key are left in the
                // text.
                string insertionKey = "___###![" + item.Key.ToUpperInvariant() + "]*###___";

                baseText = baseText.Replace(insertionKey, item.Value);
            }

            return baseText;
        }

        /// <summary>
        /// As a static readonly field, this is set before any method of the class first runs, even
        /// though it is declared last.
        /// </summary>
        private static readonly string _basePath = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Management", "WebPortal", "PortalAssets");
    }
}
