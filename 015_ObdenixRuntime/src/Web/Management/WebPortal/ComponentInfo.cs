/*
 * Holds the HTML, CSS and JavaScript text of one portal component; renderers overwrite these after
 * loading the template files.
 */
namespace Obdenix.Runtime.Web.Management.WebPortal
{
    internal sealed class ComponentInfo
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
}
